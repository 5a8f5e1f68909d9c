/*
 * Drives the login screen. After dependencies are injected, the view registers itself with the
 * user controller and wires every button. It then either runs a timed connection test or goes
 * straight to showing the login form, which then tries to log in a remembered user. Credential and
 * provider logins are not performed here: the view raises OnLoginButtonPressed or OnExternalLogin
 * and turns on a loading overlay, which the controller's success and error events turn off again.
 * Update adds Enter and Tab navigation between fields while the LoginScreen scene is active.
 */
using System;
using System.Collections;
using DependencyInjectionFramework;
using CalraTo.ConnectionTesting;
using CalraTo.Http;
using CalraTo.LocalizationManagement;
using CalraTo.SceneManagement;
using CalraTo.UserManagement.Controllers;
using CalraTo.UserManagement.EventArgs;
using CalraTo.UserManagement.Enums;
using CalraTo.UserManagement.Models;
using CalraTo.Utils;
using CalraTo.Utils.WebView;
using CalraTo.App;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using CalraTo.ConnectionTesting.Views;

namespace CalraTo.UserManagement.Views {
    public class LoginView : BaseInjectingMonoBehaviour {
        private IUserController m_UserController { get; set; }
        private ISceneManager m_SceneManager { get; set; }
        private IConnectionTestingController m_ConnectionTestingController;
        private ILocalizationController m_LocalizationController;
        private IHttpService m_HttpService;
        private IPingToServerController m_PingToServerController;
        private IWebViewController m_WebView { get; set; } = null;

        [SerializeField] private InputField m_UsernameInput;
        [SerializeField] private InputField m_PasswordInput;
        [SerializeField] private Toggle m_KeepMe;
        [SerializeField] private Button m_LoginButton;

        [Space] [SerializeField] [Tooltip("Crm login button")]
        private Button m_CrmLoginButton;

        [SerializeField] private GameObject m_CrmLoginWindow;
        [SerializeField] private Button m_PipedriveLoginButton;
        [SerializeField] private Button m_SalesforceLoginButton;
        [SerializeField] private Button m_CrmLoginWindowCloseButton;
        [Space] [SerializeField] private GameObject m_LoadingObject;
        [SerializeField] private ConnectionTestingView m_CheckConnectionView;
        [SerializeField] private GameObject m_LoginObject;
        [SerializeField] private Button m_BtnContinueOffline;
        private float m_StartTestTime;

        [Header("Link Buttons")] [SerializeField]
        private Button m_ForgotPasswordButton;

        [SerializeField] private Button m_SignUpButton;

        [SerializeField] private EventSystem m_System;
        [SerializeField] private MessageBoxView m_MessageBox;

        [SerializeField] private Button m_BtnApplicationQuit;

        [SerializeField] private GameObject m_DevText;

        /// <summary>
        /// Timeout in seconds, used by the coroutine's wait and, converted to 5000 ms, by the
        /// cancellation token.
        /// </summary>
        private float m_ConnectionTimeout = 5f;

        private InputField m_Current { get; set; }

        public event EventHandler<LoginEventArgs> OnLoginButtonPressed;
        public event EventHandler<ProviderTypes> OnExternalLogin;

        public override void InitializeDependencies() {
            // Requests all seven services in one call, then fetches each into its field.
            base.InjectDependencies<IUserController, ISceneManager, IConnectionTestingController, ILocalizationController, IHttpService, IPingToServerController, IWebViewController>();
            m_UserController = Dependencies<IUserController>();
            m_SceneManager = Dependencies<ISceneManager>();
            m_ConnectionTestingController = Dependencies<IConnectionTestingController>();
            m_LocalizationController = Dependencies<ILocalizationController>();
            m_HttpService = Dependencies<IHttpService>();
            m_PingToServerController = Dependencies<IPingToServerController>();
            m_WebView = Dependencies<IWebViewController>();
        }

        protected override void Awake() {
            base.Awake();
        }

        void Start() {
            CalraToApp.Instance.IsConnectionTestNeeded = false;
            
            if (CalraToApp.Instance.IsConnectionTestNeeded) {
                m_CheckConnectionView.gameObject.SetActive(true);
                m_LoginObject.SetActive(false);
            }
        }

        public async override void OnInitialized() {
            // Register for user updates
            m_UserController.RegisterLoginView(this);
            // Subscribed here and removed in OnDestroy, so the controller stops calling back into
            // this view once it is destroyed.
            m_UserController.OnLoginError += Handle_UserController_OnUserLoginError;
            m_UserController.OnLoginSuccess += Handle_UserController_OnUserLoginSuccess;

            // Buttons
            m_LoginButton.onClick.AddListener(delegate { Login(); });
            // Continue offline shows the form without a successful connection test.
            m_BtnContinueOffline.onClick.AddListener(delegate { ShowLogin(); });
            m_CrmLoginButton.onClick.AddListener(delegate { m_CrmLoginWindow.SetActive(true); });
            m_CrmLoginWindowCloseButton.onClick.AddListener(delegate { m_CrmLoginWindow.SetActive(false); });
            m_PipedriveLoginButton.onClick.AddListener(delegate { LoginWithPipedrive(); });
            m_SalesforceLoginButton.onClick.AddListener(delegate { LoginWithSalesforce(); });
            m_BtnApplicationQuit.onClick.AddListener(() => CalraToApp.Instance.ExitApplication());

            m_ForgotPasswordButton.onClick.AddListener(ForgotPassword);
            m_SignUpButton.onClick.AddListener(SingUp);

            if (CalraToApp.Instance.IsConnectionTestNeeded) {
                // Two timers share m_ConnectionTimeout. The token cancels the check after 5 s (5f
                // * 1000 = 5000 ms), and the coroutine shows the connection error on its own after
                // the same wait.
                var tokenSource = new System.Threading.CancellationTokenSource();
                var token = tokenSource.Token;
                var msWait = Mathf.RoundToInt(m_ConnectionTimeout * 1000f);
                tokenSource.CancelAfter(msWait);
                m_StartTestTime = Time.time;
                var connectionTimeoutCoroutine = ConnectionTimeout(tokenSource);
                StartCoroutine(connectionTimeoutCoroutine);
                bool isConnected = false;
                try {
                    // A cancelled check throws OperationCanceledException, which is logged and
                    // leaves isConnected false, so the flow ends in the error branch.
                    isConnected = await m_ConnectionTestingController.CheckConnectionsAsync(token);
                } catch (OperationCanceledException e) {
                    Console.WriteLine($"{nameof(OperationCanceledException)} thrown with message: {e.Message}");
                } finally {
                    // The source is disposed whichever way the await ends.
                    tokenSource.Dispose();
                }

                if (isConnected) {
                    // The timeout coroutine is stopped in both branches, so it cannot show the
                    // error once the result is known.
                    StopCoroutine(connectionTimeoutCoroutine);
                    ShowLogin();
                } else {
                    StopCoroutine(connectionTimeoutCoroutine);
                    m_CheckConnectionView.ShowErrorConnection();
                }

                // Clearing the flag means the next initialization of this view goes straight to
                // ShowLogin.
                CalraToApp.Instance.IsConnectionTestNeeded = false;
            } else {
                ShowLogin();
            }
        }

        private void ForgotPassword() {
            // Opens the page in the injected web view; does nothing when no web view was provided.
            m_WebView?.LoadPage(CalraTo.Api.ApiManager.ServerUrl("https://portal.example/user/forgot-password"));
        }

        private void SingUp() {
            m_WebView?.LoadPage(CalraTo.Api.ApiManager.ServerUrl("https://portal.example/user/register"));
        }

        private IEnumerator ConnectionTimeout(System.Threading.CancellationTokenSource tokenSource) {
            // Runs alongside the awaited check and reaches the lines below only if OnInitialized
            // has not stopped it within the timeout.
            yield return new WaitForSeconds(m_ConnectionTimeout);
            Debug.LogWarning("Connection test timed out");
            m_CheckConnectionView.ShowErrorConnection();
            CalraToApp.Instance.IsConnectionTestNeeded = false;
        }

        void Update() {
            // Keys are ignored until injection is done, and while another scene is active.
            if (DependenciesInitialized && m_SceneManager.GetActualScene() == "LoginScreen") {
                if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
                    // Enter on the password field submits and Enter elsewhere moves to the next
                    // field; the return skips the Tab check for this frame.
                    if (m_System.currentSelectedGameObject == m_PasswordInput.gameObject) {
                        Login();
                    } else {
                        SelectNext();
                    }

                    return;
                }

                if (Input.GetKeyDown(KeyCode.Tab)) {
                    SelectNext();
                }
            }
        }

        void SelectNext() {
            // Takes the downward navigation neighbour of the focused object, so field order comes
            // from the navigation setup. Something must already be selected.
            var next = m_System.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();
            if (next != null) {
                m_Current = next.GetComponent<InputField>();
                if (m_Current != null) {
                    // Input fields get a simulated click so they enter edit mode rather than only
                    // being selected.
                    m_Current.OnPointerClick(new PointerEventData(m_System));
                }

                m_System.SetSelectedGameObject(next.gameObject, new BaseEventData(m_System));
            }
        }

        async void ShowLogin() {
            // Starts the ping timer before the form appears, whichever path led here.
            m_PingToServerController.StartPingTimer();

            if (m_CheckConnectionView != null && m_CheckConnectionView.gameObject != null) {
                m_CheckConnectionView.gameObject.SetActive(false);
            }

            if (m_LoginObject != null) {
                m_LoginObject.SetActive(true);
            }

            // Awaited after the form is made visible, so the form shows while the remembered login
            // runs.
            await m_UserController.TryLoginRemeberdUserAsync();
        }

        void Handle_UserController_OnUserLoginError(object sender, LoginResponseArgs response) {
            // Hides the overlay that Login or the provider buttons turned on, then shows the
            // localized title with the server's message.
            m_LoadingObject?.SetActive(false);
            Debug.LogError("Error while logging user (" + response.ErrorMessage + ").");
            m_MessageBox.Init(m_LocalizationController.GetLocalizationText("message_login_error"),
                response.ErrorMessage);
        }

        void Handle_UserController_OnUserLoginSuccess(object sender, LoginResponseArgs response) {
            // Only the overlay is handled here; nothing in this view navigates on success.
            m_LoadingObject?.SetActive(false);
        }

        public void Login() {
            // The overlay stays on until one of the controller's login events fires.
            m_LoadingObject?.SetActive(true);
            // Unassigned inputs give null credentials, and a missing toggle means keep me logged
            // in.
            OnLoginButtonPressed?.Invoke(this,
                new LoginEventArgs(m_UsernameInput?.text, m_PasswordInput?.text, m_KeepMe != null ? m_KeepMe.isOn : true));
        }

        public void LoginWithPipedrive() {
            // When offline, no event is raised and an offline message is shown instead. When
            // online, the CRM window closes and the overlay appears.
            if (m_HttpService.IsOnline) {
                OnExternalLogin?.Invoke(this, ProviderTypes.PIPEDRIVE);
                m_CrmLoginWindow.SetActive(false);
                m_LoadingObject.SetActive(true);
            }
            else {
                m_MessageBox.Init(m_LocalizationController.GetLocalizationText("message_offline_error"), m_LocalizationController.GetLocalizationText("message_offline_text"));
            }
        }

        public void LoginWithSalesforce() {
            // Same flow as LoginWithPipedrive, with the SALESFORCE provider.
            if (m_HttpService.IsOnline) {
                OnExternalLogin?.Invoke(this, ProviderTypes.SALESFORCE);
                m_CrmLoginWindow.SetActive(false);
                m_LoadingObject.SetActive(true);
            }
            else {
                m_MessageBox.Init(m_LocalizationController.GetLocalizationText("message_offline_error"), m_LocalizationController.GetLocalizationText("message_offline_text"));
            }
        }

        protected override void OnDestroy() {
            // Unregister from user updates
            if (m_UserController != null) {
                // The null check covers a view destroyed before injection ran.
                m_UserController.OnLoginError -= Handle_UserController_OnUserLoginError;
                m_UserController.OnLoginSuccess -= Handle_UserController_OnUserLoginSuccess;
                m_UserController.UnRegisterLoginView();
            }

            base.OnDestroy();
        }
    }
}
