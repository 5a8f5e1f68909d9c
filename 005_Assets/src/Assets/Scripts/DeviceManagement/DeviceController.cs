/*
 * Builds a Device record for the running machine and registers it with the API, storing the
 * returned ID in app settings. Dependencies are injected first, then OnInitialized fills the
 * Device from the user ID and platform. If settings already hold an ID, that ID is reused and no
 * registration is needed. GetRegisteredDeviceAsync calls RegisterDeviceAsync on demand. A
 * successful registration saves settings, sets DeviceInitialized and raises OnDeviceRegistered.
 */
using CalraTo.Api;
using CalraTo.App.Controllers;
using CalraTo.DeviceManagement.Models;
using CalraTo.UserManagement;
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace CalraTo.DeviceManagement
{
    public class DeviceController : DependencyInjectionFramework.BaseInjectingObject, IDeviceController
    {
        /// <summary>
        /// True once Device has an ID, either loaded from settings or returned by the API; while
        /// true, RegisterDeviceAsync returns at once.
        /// </summary>
        public bool DeviceInitialized { get; private set; }

        public event EventHandler<Device> OnDeviceRegistered;

        #region Dependencies
        private Device Device { get; set; }
        private IApiManager m_ApiManager { get; set; }
        private IUserManager m_UserManager { get; set; }
        private IAppSettingsController m_AppSettingsController { get; set; }
        #endregion
        #region DependencyInjection

        public override void InitializeDependencies()
        {
            // This must run before OnInitialized, since InitializeDevice dereferences
            // m_UserManager and m_AppSettingsController.
            InjectDependencies<IApiManager, IUserManager, IAppSettingsController>();

            m_ApiManager = Dependencies<IApiManager>();
            m_UserManager = Dependencies<IUserManager>();
            m_AppSettingsController = Dependencies<IAppSettingsController>();
        }

        public override void OnInitialized()
        {
            InitializeDevice();
        }

        #endregion

        /// <summary>
        /// Editor platforms map like their players; any platform not listed here, such as WebGL,
        /// falls to Web.
        /// </summary>
        public DeviceTypesEnum GetIDDeviceType(RuntimePlatform platform)
        {
            switch (platform)
            {
                case RuntimePlatform.Android:
                    return DeviceTypesEnum.Android;
                case RuntimePlatform.IPhonePlayer:
                    return DeviceTypesEnum.iOS;
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    return DeviceTypesEnum.Windows;
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    return DeviceTypesEnum.MacOS;
                case RuntimePlatform.LinuxPlayer:
                    return DeviceTypesEnum.Linux;
                default:
                    return DeviceTypesEnum.Web;
            }
        }

        /// <summary>
        /// If registration fails, Device is still returned without a new ID and DeviceInitialized
        /// stays false, so a later call tries again.
        /// </summary>
        public async Task<Device> GetRegisteredDeviceAsync()
        {
            if (!DeviceInitialized)
            {
                await RegisterDeviceAsync();
            }

            return Device;
        }

        public async Task RegisterDeviceAsync()
        {
            if (DeviceInitialized)
            {
                return;
            }

            // Settings must be loaded because the new ID is written into them and saved.
            if (m_AppSettingsController == null || !m_AppSettingsController.IsLoaded)
            {
                throw new Exception("Application settings are not loaded.");
            }

            var deviceID = await m_ApiManager.RegisterDeviceAsync(Device);

            // Any ID below 0 is treated as a failure, so nothing is stored, saved or raised.
            if (deviceID > -1)
            {
                Device.ID = deviceID;
                m_AppSettingsController.AppSettings.Device.ID = Device.ID;

                // If saving throws, Device.ID is already set but DeviceInitialized stays false and
                // no event fires.
                await m_AppSettingsController.SaveAppSettingsAsync();

                DeviceInitialized = true;
                OnDeviceRegistered?.Invoke(this, Device);
            }
        }

        #region Private methods

        private void InitializeDevice()
        {
            Device = new Device();

            Device.OsSpecificIdDevice = m_UserManager.GetUniqueUserID();
            // Android uses the model string as the name, while other platforms use the user-facing
            // device name.
            Device.Name = Application.platform == RuntimePlatform.Android ? SystemInfo.deviceModel : SystemInfo.deviceName;
            Device.DeviceType = (int)GetIDDeviceType(Application.platform);

            // With settings not yet loaded, the Device keeps no ID and registration later goes
            // through the API.
            if (!m_AppSettingsController.IsLoaded)
            {
                return;
            }

            if (m_AppSettingsController.AppSettings.Device != null)
            {
                if (m_AppSettingsController.AppSettings?.Device?.ID != null)
                {
                    // A stored ID of -1 counts as unregistered; any other value is reused with its
                    // notification token, skipping the API call.
                    if (m_AppSettingsController.AppSettings?.Device.ID != -1)
                    {
                        Device.ID = m_AppSettingsController.AppSettings?.Device.ID;
                        Device.NotificationToken = m_AppSettingsController.AppSettings?.Device.NotificationToken;
                        DeviceInitialized = true;
                    }
                }
            }
        }

        #endregion
    }
}
