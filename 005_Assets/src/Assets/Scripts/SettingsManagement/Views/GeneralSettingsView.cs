/*
 * Shows the general settings panel: the signed-in user's name, email and avatar or initials, plus
 * controls for content-maker mode, texture count, proxy, kiosk mode, language and automatic
 * meeting closing. OnInitialized fills every control from stored settings before it attaches any
 * change listener. The change handlers take an isInitialization flag so that this loading step
 * does not write values back. After that, each control change is saved immediately as a string
 * setting. When a language finishes loading, the auto-close dropdown is rebuilt so its labels
 * follow the new language.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using CalraTo.LocalizationManagement;
using CalraTo.UserManagement.Controllers;
using CalraTo.Http;
using DependencyInjectionFramework;
using CalraTo.Utils;

namespace CalraTo.SettingsManagement.Views
{
    public class GeneralSettingsView : BaseInjectingMonoBehaviour
    {
        [SerializeField] private Text m_TxtUserFullName;
        [SerializeField] private Text m_TxtUserEmail;
        [SerializeField] private Text m_TxtUserInitials;
        [SerializeField] private Image m_ImgUserPicture;

        [SerializeField] private GameObject m_CmModeObject;
        [SerializeField] private Toggle m_TglCmMode;

        [SerializeField] private Slider m_SldTexturesCount;
        [SerializeField] private Text m_TxtTexturesCount;

        [SerializeField] private Toggle m_TglUseProxy;
        [SerializeField] private GameObject m_TglUseProxyLine;
        [SerializeField] private GameObject m_ProxyDetail;
        [SerializeField] private InputField m_InputProxyAddress;
        [SerializeField] private InputField m_InputProxyPort;
        [SerializeField] private Toggle m_TglUseProxyLogin;
        [SerializeField] private InputField m_InputProxyLoginUsername;
        [SerializeField] private Text m_InputProxyLoginUsernamePlaceholder;
        [SerializeField] private InputField m_InputProxyLoginPassword;
        [SerializeField] private Text m_InputProxyLoginPasswordPlaceholder;

        [SerializeField] private Dropdown m_DropLanguage;
        [SerializeField] private Dropdown m_DropCloseMeetings;

        [SerializeField] private Button m_BtnChangePassword;
        [SerializeField] private Button m_BtnAbout;
        [SerializeField] private Button m_BtnLogout;

        [SerializeField] private Toggle m_TglUseKioskMode;
        [SerializeField] private GameObject m_TglUseKioskModeLine;
        [SerializeField] private GameObject m_KioskModeDetail;
        [SerializeField] private InputField m_InputKioskModePin;

        [SerializeField] private GameObject m_ChangePasswordDialog;
        [SerializeField] private GameObject m_AboutDialog;
        [SerializeField] private Button m_BtnCloseAboutDialog;
        [SerializeField] private Text m_TxtAppVersion;

        [SerializeField] private GameObject m_LoadingIcon;

        [SerializeField] private MessageBoxView m_MessageBox;

        private IUserController m_UserController;
        private ISettingsController m_SettingsController;
        private ILocalizationController m_LocalizationController;
        private IHttpService m_HttpService;

        /// <summary>
        /// Maps each localized auto-close label to its value in minutes. It is rebuilt whenever the
        /// language changes, because its keys are translated text.
        /// </summary>
        private Dictionary<string, int> m_AutoCloseMeetingsOptions;
        /// <summary>
        /// The placeholder colour for enabled proxy login fields, written as 0–255 channel values
        /// scaled into Unity's 0–1 range (90/255 ≈ 0.35, 198/255 ≈ 0.78, 243/255 ≈ 0.95) and fully
        /// opaque.
        /// </summary>
        private Color m_EnabledTextColor = new Color(90f / 255f, 198f / 255f, 243f / 255f, 255f / 255f);
        /// <summary>
        /// Disabled placeholders are white at half alpha.
        /// </summary>
        private Color m_DisabledTextColor = new Color(1f, 1f, 1f, 0.5f);

        public override void InitializeDependencies()
        {
            // The loading indicator is switched on here and switched off at the end of
            // OnInitialized. The null-conditional skips it when no indicator is assigned.
            m_LoadingIcon?.SetActive(true);
            InjectDependencies<ILocalizationController, IUserController, ISettingsController, IHttpService>();

            m_LocalizationController = Dependencies<ILocalizationController>();
            m_UserController = Dependencies<IUserController>();
            m_SettingsController = Dependencies<ISettingsController>();
            m_HttpService = Dependencies<IHttpService>();
        }

        public override void OnInitialized()
        {
            // The handler is subscribed here and removed in OnDestroy, so the controller does not
            // keep calling into a destroyed view.
            m_LocalizationController.OnLanguageLoaded += OnLanguageLoadedHandler;
            // Set user name and email
            m_TxtUserFullName.text = m_UserController.UserManager.ActiveUser.LoginData.Name + " " + m_UserController.UserManager.ActiveUser.LoginData.Surname + " (" + m_UserController.UserManager.ActiveUser.LoginData.CompanyName + ")";
            m_TxtUserEmail.text = m_UserController.UserManager.ActiveUser.LoginData.Email;

            // Set user avatar
            Sprite avatar = m_SettingsController.GetUserAvatar();
            if (avatar != null)
            {
                m_TxtUserInitials.gameObject.SetActive(false);
                m_ImgUserPicture.sprite = avatar;
                m_ImgUserPicture.color = Color.white;
            }
            else
            {
                // Without an avatar, the initials are the first character of the name and of the
                // surname. The initials text stays visible because only the avatar branch hides
                // it.
                m_TxtUserInitials.text = m_UserController.UserManager.ActiveUser.LoginData.Name[0].ToString() + m_UserController.UserManager.ActiveUser.LoginData.Surname[0].ToString();
            }

            // The CM mode row is switched on only for content-maker users. For other users the row
            // keeps its scene state, although the toggle listener below is still attached.
            if (m_UserController.UserManager.ActiveUser != null && m_UserController.UserManager.ActiveUser.IsContentMaker)
            {
                // Set CM Mode
                m_CmModeObject.SetActive(true);
                m_TglCmMode.isOn = m_UserController.UserManager.ActiveUser.CMMode;
            }

            // Set slider of textures
            m_SldTexturesCount.value = m_SettingsController.GetSetting("textures-number").GetInt();
            // Passing true only updates the label; the value just read is not saved again.
            TexturesCountChanged(m_SldTexturesCount.value, true);

            // Set proxy
            m_TglUseProxy.isOn = m_SettingsController.GetSetting("proxy-use-proxy").GetBool();
            // No listener is attached yet when isOn is set, so this explicit call with
            // isInitialization true is what shows or hides the proxy detail panel.
            UseProxyChanged(m_TglUseProxy.isOn, true);

            m_InputProxyAddress.text = m_SettingsController.GetSetting("proxy-address").GetString();
            m_InputProxyPort.text = m_SettingsController.GetSetting("proxy-port").GetString();
            m_TglUseProxyLogin.isOn = m_SettingsController.GetSetting("proxy-use-login").GetBool();
            // This applies the enabled or disabled look of the login fields that matches the
            // stored flag, without saving the flag.
            UseProxyLoginChanged(m_TglUseProxyLogin.isOn, true);
            m_InputProxyLoginUsername.text = m_SettingsController.GetSetting("proxy-username").GetString();
            m_InputProxyLoginPassword.text = m_SettingsController.GetSetting("proxy-password").GetString();

            // Set kiosk
            m_TglUseKioskMode.isOn = m_SettingsController.GetSetting("kiosk-use-kiosk").GetBool();
            UseKioskChanged(m_TglUseKioskMode.isOn, true);
            m_InputKioskModePin.text = m_SettingsController.GetSetting("kiosk-pin").GetString();

            // Create primary values of dropdowns 
            List<string> languages = new List<string>();
            string iso = m_SettingsController.GetSetting("languageIso").GetString();
            // Stays -1 when the stored ISO code matches none of the available languages.
            int currentIsoItem = -1;

            List<Language> availableLanguages = m_LocalizationController.GetAvailableLanguages();
            for (var i = 0; i < availableLanguages.Count; i++)
            {
                // Options are added in the order GetAvailableLanguages returns them, so the
                // dropdown index equals the language's index in that list.
                languages.Add(availableLanguages[i].Title);
                if (availableLanguages[i].Iso == iso)
                {
                    currentIsoItem = i;
                }
            }

            m_DropLanguage.AddOptions(languages);
            // The Dropdown clamps a -1 from an unmatched ISO code to the first option. Nothing is
            // saved because the listener is added on the next line.
            m_DropLanguage.value = currentIsoItem;
            m_DropLanguage.onValueChanged.AddListener((_value) => { LanguageChanged(_value); });

            InitDropdownAutoCloseMeeting();

            // Init Events
            // CM Mode
            m_TglCmMode.onValueChanged.AddListener((_value) => { m_SettingsController.CmModChanged(_value); });
            // Textures
            m_SldTexturesCount.onValueChanged.AddListener((_value) => { TexturesCountChanged(_value); });
            // Proxy
            m_TglUseProxy.onValueChanged.AddListener((_value) => { UseProxyChanged(_value); });
            m_TglUseProxyLogin.onValueChanged.AddListener((_value) => { UseProxyLoginChanged(_value); });

            // KIOSK
            m_TglUseKioskMode.onValueChanged.AddListener((_value) => { UseKioskChanged(_value); });
            m_InputProxyAddress.onValueChanged.AddListener((_value) => { InputProxyAddressChanged(_value); });
            m_InputProxyPort.onValueChanged.AddListener((_value) => { InputProxyPortChanged(_value); });
            m_InputProxyLoginUsername.onValueChanged.AddListener((_value) => { InputProxyUsernameChanged(_value); });
            m_InputProxyLoginPassword.onValueChanged.AddListener((_value) => { InputProxyPasswordChanged(_value); });
            m_InputKioskModePin.onValueChanged.AddListener((_value) => { InputKioskPinChanged(_value); });

            // Loading has finished once all controls are filled and all listeners attached.
            m_LoadingIcon?.SetActive(false);
        }

        private void OnLanguageLoadedHandler(object sender, System.EventArgs e)
        {
            // InitDropdownAutoCloseMeeting appends options and adds the listener again, so both
            // are removed first. Otherwise the labels would duplicate and each change would be
            // saved twice.
            m_DropCloseMeetings.ClearOptions();
            m_DropCloseMeetings.onValueChanged.RemoveListener(AutoCloseMeetingsChanged);

            InitDropdownAutoCloseMeeting();
        }

        /// <summary>
        /// Button listeners and the version label are set up here. The handlers use the injected
        /// services only when a button is clicked.
        /// </summary>
        private void Start()
        {
            m_BtnChangePassword.onClick.AddListener(() => { ShowChangePassword(true); });
            m_BtnAbout.onClick.AddListener(() => { ShowAbout(true); });
            m_BtnLogout.onClick.AddListener(() => { Logout(); });
            m_BtnCloseAboutDialog.onClick.AddListener(() => { ShowAbout(false); });
            m_TxtAppVersion.text = Application.version;
        }

        private void InitDropdownAutoCloseMeeting()
        {
            // The localized labels are the keys, so two labels that translate to the same text
            // would make this initializer throw. Options appear in this order: never, 30, 60 and
            // 120 minutes.
            m_AutoCloseMeetingsOptions = new Dictionary<string, int>
            {
                { m_LocalizationController.GetLocalizationText("txt_auto_close_meetings_never"), 0 },
                { m_LocalizationController.GetLocalizationText("txt_auto_close_meetings_30minutes"), 30 },
                { m_LocalizationController.GetLocalizationText("txt_auto_close_meetings_1hour"), 60 },
                { m_LocalizationController.GetLocalizationText("txt_auto_close_meetings_2hours"), 120 }
            };

            // Set dropdown close meetings
            int currentValue = m_SettingsController.GetSetting("automaticaly-close-meetings").GetInt();
            // Depends on Values and Keys enumerating in the same order, so the index found here
            // matches the option label. For example, a stored 60 gives index 2, and a value not in
            // the list gives -1, which the dropdown clamps to the first option.
            int currentIndex = m_AutoCloseMeetingsOptions.Values.ToList().IndexOf(currentValue);

            // Init options in dropdowns
            m_DropCloseMeetings.AddOptions(m_AutoCloseMeetingsOptions.Keys.ToList());
            // The stored choice is applied before the listener is attached, so loading it does not
            // save it again.
            m_DropCloseMeetings.value = currentIndex;
            m_DropCloseMeetings.onValueChanged.AddListener(AutoCloseMeetingsChanged);
        }

        /// <summary>
        /// Input fields save on every onValueChanged call, which means each keystroke writes the
        /// setting.
        /// </summary>
        private void InputProxyUsernameChanged(string value)
        {
            m_SettingsController.UpdateSetting("proxy-username", value);
        }

        private void InputProxyPasswordChanged(string value)
        {
            m_SettingsController.UpdateSetting("proxy-password", value);
        }

        private void InputKioskPinChanged(string value)
        {
            m_SettingsController.UpdateSetting("kiosk-pin", value);
        }

        private void InputProxyPortChanged(string value)
        {
            // The port is saved as raw text, with no numeric check in this view.
            m_SettingsController.UpdateSetting("proxy-port", value);
        }

        private void InputProxyAddressChanged(string value)
        {
            m_SettingsController.UpdateSetting("proxy-address", value);
        }

        private void Logout()
        {
            m_SettingsController.LogoutUser();
        }

        private void ShowAbout(bool show)
        {
            m_AboutDialog.SetActive(show);
        }

        private void ShowChangePassword(bool show)
        {
            // The dialog opens only when the HTTP service reports being online. Otherwise an
            // offline message box is shown, and the show argument has no effect.
            if (m_HttpService.IsOnline)
                m_ChangePasswordDialog.SetActive(show);
            else
                m_MessageBox.Init(m_LocalizationController.GetLocalizationText("message_offline_error"), m_LocalizationController.GetLocalizationText("message_offline_text"), null);
        }

        private void LanguageChanged(int value)
        {
            // Maps the shown title back to a language by comparing titles. The first match wins,
            // and a title with no match saves nothing.
            string languageTitle = m_DropLanguage.options[value].text;
            Language selectedLanguage = (m_LocalizationController.GetAvailableLanguages().FirstOrDefault(lan => lan.Title == languageTitle));

            if (selectedLanguage != null)
                m_SettingsController.UpdateSetting("languageIso", selectedLanguage.Iso);
        }

        private void AutoCloseMeetingsChanged(int value)
        {
            string selectedOptionTitle = m_DropCloseMeetings.options[value].text;
            // The minutes come from the option's label text. For example, the 30-minutes label
            // maps to 30 and is stored as "30".
            int selectedValue = m_AutoCloseMeetingsOptions[selectedOptionTitle];
            m_SettingsController.UpdateSetting("automaticaly-close-meetings", selectedValue.ToString());
        }

        private void UseProxyLoginChanged(bool value, bool isInitialization = false)
        {
            if (value)
            {
                m_InputProxyLoginPassword.interactable = true;
                m_InputProxyLoginPasswordPlaceholder.color = m_EnabledTextColor;
                m_InputProxyLoginUsername.interactable = true;
                m_InputProxyLoginUsernamePlaceholder.color = m_EnabledTextColor;
            }
            else
            {
                m_InputProxyLoginPassword.interactable = false;
                m_InputProxyLoginPasswordPlaceholder.color = m_DisabledTextColor;
                m_InputProxyLoginUsername.interactable = false;
                m_InputProxyLoginUsernamePlaceholder.color = m_DisabledTextColor;
            }

            // Saved with bool.ToString() as "True" or "False", the form SettingModel.GetBool reads
            // back.
            if (!isInitialization)
                m_SettingsController.UpdateSetting("proxy-use-login", value.ToString());
        }

        private void UseProxyChanged(bool value, bool isInitialization = false)
        {
            // The detail panel and the single-line toggle row are shown one at a time, never both.
            if (value)
            {
                m_ProxyDetail.SetActive(true);
                m_TglUseProxyLine.SetActive(false);
            }
            else
            {
                m_ProxyDetail.SetActive(false);
                m_TglUseProxyLine.SetActive(true);
            }

            if (!isInitialization)
                m_SettingsController.UpdateSetting("proxy-use-proxy", value.ToString());

        }

        /// <summary>
        /// Behaves like UseProxyChanged, but for the kiosk detail panel and the kiosk-use-kiosk
        /// setting.
        /// </summary>
        private void UseKioskChanged(bool value, bool isInitialization = false)
        {
            if (value)
            {
                m_KioskModeDetail.SetActive(true);
                m_TglUseKioskModeLine.SetActive(false);
            }
            else
            {
                m_KioskModeDetail.SetActive(false);
                m_TglUseKioskModeLine.SetActive(true);
            }

            if (!isInitialization)
                m_SettingsController.UpdateSetting("kiosk-use-kiosk", value.ToString());
        }

        private void TexturesCountChanged(float value, bool isInitialization = false)
        {
            // A whole slider value such as 12f prints as "12". That same text is saved below and
            // is the form GetInt can parse on the next load.
            m_TxtTexturesCount.text = "" + value;

            if (!isInitialization)
                m_SettingsController.UpdateSetting("textures-number", value.ToString());
        }

        protected override void OnDestroy()
        {
            // Removes the language handler subscribed in OnInitialized before the base class
            // cleans up.
            m_LocalizationController.OnLanguageLoaded -= OnLanguageLoadedHandler;
            base.OnDestroy();
        }
    }
}
