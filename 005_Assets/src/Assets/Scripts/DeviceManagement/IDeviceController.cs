/*
 * Injectable device registration: registers this device, returns the registered Device, and maps a
 * Unity runtime platform to a DeviceTypesEnum value. OnDeviceRegistered hands listeners the
 * Device, and DeviceInitialized reports its readiness.
 */
using System;
using System.Threading.Tasks;
using CalraTo.DeviceManagement.Models;
using DependencyInjectionFramework;
using DependecyInjectionFramework.Utils;
using CalraTo.Data;
using Device = CalraTo.DeviceManagement.Models.Device;

namespace CalraTo.DeviceManagement
{
    public interface IDeviceController: IInjectable
    {
        event EventHandler<Device> OnDeviceRegistered;
        bool DeviceInitialized { get;}
        Task RegisterDeviceAsync();

        Task<Device> GetRegisteredDeviceAsync();
        DeviceTypesEnum GetIDDeviceType(UnityEngine.RuntimePlatform platform);

    }
}
