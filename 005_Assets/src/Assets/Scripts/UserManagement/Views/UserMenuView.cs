/*
 * Top-bar user menu. It shows the active user's full name with a (CM) suffix in content-maker
 * mode, resizes itself to fit that label, and toggles a submenu. Its buttons lead to the settings
 * scene, application exit and logout, through the injected user controller and scene manager.
 */
using System;
using DependencyInjectionFramework;
using CalraTo.SceneManagement;
using CalraTo.UserManagement.Controllers;
using CalraTo.App;
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.UserManagement.Views {
    public class UserMenuView : BaseInjectingMonoBehaviour {
        private IUserController m_UserController { get; set; }

        [SerializeField] private Button m_BtnUser;
        [SerializeField] private GameObject m_UserSubmenuObject;
        [SerializeField] private Button m_BtnUserSubmenuBackground;
        [SerializeField] private Button m_BtnLogout;
        [SerializeField] private Button m_BtnSettings;
        [SerializeField] private Button m_BtnExitApplication;
        [SerializeField] private Text m_UsernameText;
        private ISceneManager m_SceneManager;

        public override void InitializeDependencies() {
            base.InjectDependencies<IUserController, ISceneManager>();
            m_UserController = Dependencies<IUserController>();
            m_SceneManager = Dependencies<ISceneManager>();
        }

        // Start is called before the first frame update
        void Start() {
            // Most buttons are optional through the null-conditional operator, but the exit button
            // must be assigned.
            m_BtnUser?.onClick.AddListener(delegate { ShowSubmenu(true); });
            m_BtnUserSubmenuBackground?.onClick.AddListener(delegate { ShowSubmenu(false); });
            m_BtnSettings?.onClick.AddListener(delegate { ShowSettingsScreen(); });
            m_BtnExitApplication.onClick.AddListener(() => CalraToApp.Instance.ExitApplication());
            m_BtnLogout?.onClick.AddListener(delegate { LogoutAsync(); });
            if (m_UsernameText != null) {
                // A missing user or missing login data gives blank name parts, but the CMMode
                // check below needs an active user.
                m_UsernameText.text = $"{m_UserController.UserManager.ActiveUser?.LoginData?.Name} {m_UserController.UserManager.ActiveUser?.LoginData?.Surname}";
                if (m_UserController.UserManager.ActiveUser.CMMode) {
                    m_UsernameText.text += " (CM)";
                }
                // The label width is set to its preferred width so the full name fits on one line.
                m_UsernameText.rectTransform.sizeDelta = new Vector2(m_UsernameText.preferredWidth, m_UsernameText.rectTransform.sizeDelta.y);
            }

            RectTransform childRectTransform = gameObject.GetComponent<RectTransform>();
            // The menu widens by the label width plus 18 (4 * 4.5). For example, a 120-wide label
            // on a 60-wide menu gives 198.
            childRectTransform.sizeDelta = new Vector2((m_UsernameText != null ? m_UsernameText.preferredWidth : 0) + childRectTransform.sizeDelta.x + (4 * 4.5f), childRectTransform.sizeDelta.y);
        }

        void ShowSettingsScreen() {
            m_SceneManager.LoadSceneAsync("SettingsScreen");
        }

        void ShowSubmenu(bool show) {
            m_UserSubmenuObject.SetActive(show);
        }

        public async void LogoutAsync() {
            // async void, so callers cannot await the logout; the controller's task is awaited
            // here.
            await m_UserController.LogoutActiveUserAsync();
        }
    }
}
