/*
 * Runs a change-password dialog. It reads three input fields and checks locally that the new and
 * confirm entries match. It then asks the user manager to change the password asynchronously and
 * reports the outcome in a message box. Dependencies are resolved in InitializeDependencies, and
 * then OnInitialized wires the save and close buttons. While the active scene is SettingsScreen,
 * Tab moves focus down to the next selectable control. Closing hides the dialog and empties all
 * three fields.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using CalraTo.LocalizationManagement;
using CalraTo.SceneManagement;
using CalraTo.UserManagement;
using CalraTo.Utils;
using CalraTo.UserManagement.Models;
using DependencyInjectionFramework;

namespace CalraTo.SettingsManagement.Views
{
    public class ChangePasswordView : BaseInjectingMonoBehaviour
    {
        [SerializeField]
        private InputField m_InputOldPassword;
        [SerializeField]
        private InputField m_InputNewPassword;
        [SerializeField]
        private InputField m_InputConfirmPassword;
        [SerializeField]
        private Button m_SaveNewPassword;

        [SerializeField]
        private EventSystem m_EventSystem;

        [SerializeField]
        private MessageBoxView m_MessageBox;
        [SerializeField]
        private Button m_BtnClose;

        private ISceneManager m_SceneManager;
        private IUserManager m_UserManager { get; set; }
        private ILocalizationController m_LocalizationController;

        public override void InitializeDependencies()
        {
            // The three Dependencies lookups below read the services registered by this injection
            // call, so it has to come first.
            InjectDependencies<ISceneManager, ILocalizationController, IUserManager>();

            m_SceneManager = Dependencies<ISceneManager>();
            m_LocalizationController = Dependencies<ILocalizationController>();
            m_UserManager = Dependencies<IUserManager>();
        }

        public override void OnInitialized()
        {
            m_SaveNewPassword.onClick.AddListener(() => { SaveNewPassword(); });
            m_BtnClose.onClick.AddListener(CloseChangePasswordWindow);
        }

        private InputField m_Current
        {
            get; set;
        }

        private void Update()
        {

            // Tab navigation works only while the scene manager reports SettingsScreen as the
            // current scene, compared as plain text.
            if (m_SceneManager.GetActualScene() == "SettingsScreen" && Input.GetKeyDown(KeyCode.Tab))
                SelectNext();
        }

        private void SelectNext()
        {
            // Follows the downward navigation link of the currently selected Selectable, so the
            // tab order comes from the UI navigation setup, not from the order of the fields
            // declared here.
            var next = m_EventSystem.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();
            if (next != null)
            {
                  m_Current = next.GetComponent<InputField>();
            // Input fields also get a simulated pointer click so that they become active for
            // typing, while other selectables such as the save button are only selected.
            if (m_Current != null)
                m_Current.OnPointerClick(new PointerEventData(m_EventSystem));

                m_EventSystem.SetSelectedGameObject(next.gameObject, new BaseEventData(m_EventSystem));
            }

        }

        /// <summary>
        /// This is an async void method started from the save button listener, so nothing awaits it
        /// and the UI keeps running while the request is pending.
        /// </summary>
        private async void SaveNewPassword()
        {
            // The match check runs before any request is made. An empty new password with an empty
            // confirmation still counts as a match and is sent.
            if (m_InputNewPassword.text == m_InputConfirmPassword.text)
            {
                ChangePasswordResultModel result = await m_UserManager.TryChangePasswordAsync(m_InputOldPassword.text, m_InputNewPassword.text);
                // Only on success is CloseChangePasswordWindow handed to the message box as its
                // callback. Every failure branch passes null, which leaves the dialog and the
                // entered text in place.
                if (result.Sucess)
                    m_MessageBox.Init(m_LocalizationController.GetLocalizationText("message_password_changed"), m_LocalizationController.GetLocalizationText("message_new_pwd_changed"), CloseChangePasswordWindow);
                else
                {
                    // The server's message is shown only in the default branch. If it is null or
                    // empty, a generic localized text takes its place.
                    string message = string.IsNullOrEmpty(result.Message) ? m_LocalizationController.GetLocalizationText("message_something_went_wrong") : result.Message;
                    switch (result.Result)
                    {
                        case ChangePasswordResult.WRONG_OLD_PASS:
                            m_MessageBox.Init(m_LocalizationController.GetLocalizationText("message_new_pwd_error"), m_LocalizationController.GetLocalizationText("message_old_password_wrong"), null);
                            break;
                        case ChangePasswordResult.WRONG_NEW_PASS:
                            m_MessageBox.Init(m_LocalizationController.GetLocalizationText("meesage_login_pwd_error"), m_LocalizationController.GetLocalizationText("message_worng_new_password"), null);
                            break;
                        default:
                            m_MessageBox.Init(m_LocalizationController.GetLocalizationText("message_new_pwd_error"), message, null);
                            break;
                    }
                }
            }
            else
            {
                Debug.LogWarning("New password is not same as password in confirm row.");
                m_MessageBox.Init(m_LocalizationController.GetLocalizationText("message_new_pwd_error"), m_LocalizationController.GetLocalizationText("message_new_pwd_error_not_same"), null);
            }

        }

        public void CloseChangePasswordWindow()
        {
            // The dialog is hidden and then its fields are cleared, so it starts empty the next
            // time it is shown.
            gameObject.SetActive(false);
            ClearInputFields();
        }

        private void ClearInputFields()
        {
            m_InputOldPassword.text =
            m_InputNewPassword.text =
            m_InputConfirmPassword.text =
            "";
        }
    }
}
