/*
 * Runs the settings screen's side menu. The general, terms and privacy policy buttons switch which
 * content panel is active and highlight the chosen button. The other buttons return to the
 * previous scene, open the reset app or bug report dialog, or ask for confirmation before clearing
 * the cache. Services come from dependency injection, and button listeners are attached in Start.
 * The bug report dialog opens only while the HTTP service reports being online; otherwise an
 * offline message box appears.
 */
using UnityEngine;
using UnityEngine.UI;
using CalraTo.LocalizationManagement;
using CalraTo.SceneManagement;
using CalraTo.Utils;
using CalraTo.Http;
using DependencyInjectionFramework;

namespace CalraTo.SettingsManagement.Views
{
    public class SettingsView : BaseInjectingMonoBehaviour
    {
        [SerializeField] private Button m_BtnBack, m_BtnGeneral, m_BtnTerms, m_BtnPrivacyPolicy, m_BtnResetApp, m_BtnClearCache, m_BtnBugReport;
        [SerializeField] private GameObject m_GeneralObject, m_TermsObject, m_PrivacyPolicyObject;
        [SerializeField] private MessageBoxView m_MessageBox;
        [SerializeField] private GameObject m_BugReportDialog, m_ResetAppDialog;

        /// <summary>
        /// The selected menu button gets a faint white tint at 10% alpha, and unselected buttons
        /// are fully transparent.
        /// </summary>
        private Color m_SelectedColor = new Color(1f, 1f, 1f, 0.1f);
        private Color m_NonSelectedColor = new Color(1f, 1f, 1f, 0f);

        private ISceneManager m_SceneManager;
        private ISettingsController m_SettingsController;
        private ILocalizationController m_LocalizationController;
        private IHttpService m_HttpService;

        public override void InitializeDependencies()
        {
            InjectDependencies<ISceneManager, ISettingsController, ILocalizationController, IHttpService>();

            m_SceneManager = Dependencies<ISceneManager>();
            m_SettingsController = Dependencies<ISettingsController>();
            m_LocalizationController = Dependencies<ILocalizationController>();
            m_HttpService = Dependencies<IHttpService>();
        }

        private void Start()
        {
            m_BtnBack.onClick.AddListener(() => { BackToPreviousScene(); });
            m_BtnGeneral.onClick.AddListener(() => { OpenGeneralSettings(); });
            m_BtnTerms.onClick.AddListener(() => { OpenTerms(); });
            m_BtnPrivacyPolicy.onClick.AddListener(() => { OpenPrivacyPolicy(); });
            m_BtnClearCache.onClick.AddListener(() => { ShowClearCacheDialog(); });
            // The reset dialog opens without the online check that bug reporting uses.
            m_BtnResetApp.onClick.AddListener(() => { m_ResetAppDialog.SetActive(true); });
            m_BtnBugReport.onClick.AddListener(() => { OpenBugReportDialog(); });
        }

        private void BackToPreviousScene()
        {
            // The target scene is whatever the scene manager records as the previous scene.
            m_SceneManager.LoadSceneAsync(m_SceneManager.GetPreviousScene());
        }

        private void OpenGeneralSettings()
        {
            // Each Open method switches off the other two panels before switching on its own, so
            // exactly one of the three panels is active afterwards.
            SelectButton(m_PrivacyPolicyObject, m_BtnPrivacyPolicy, false);
            SelectButton(m_TermsObject, m_BtnTerms, false);
            SelectButton(m_GeneralObject, m_BtnGeneral, true);
        }

        private void OpenTerms()
        {
            SelectButton(m_PrivacyPolicyObject, m_BtnPrivacyPolicy, false);
            SelectButton(m_GeneralObject, m_BtnGeneral, false);
            SelectButton(m_TermsObject, m_BtnTerms, true);
        }

        private void OpenPrivacyPolicy()
        {
            SelectButton(m_TermsObject, m_BtnTerms, false);
            SelectButton(m_GeneralObject, m_BtnGeneral, false);
            SelectButton(m_PrivacyPolicyObject, m_BtnPrivacyPolicy, true);
        }

        private void OpenBugReportDialog()
        {
            if (m_HttpService.IsOnline)
                m_BugReportDialog.SetActive(true);
            else
                m_MessageBox.Init(m_LocalizationController.GetLocalizationText("message_offline_error"), m_LocalizationController.GetLocalizationText("message_offline_text"), null);
        }

        /// <summary>
        /// Shows or hides the panel and tints the button's Image component, so each button passed
        /// in needs an Image.
        /// </summary>
        private void SelectButton(GameObject content, Button btn, bool selected)
        {
            content.SetActive(selected);
            Image img = btn.GetComponent<Image>();

            if (selected)
                img.color = m_SelectedColor;
            else
                img.color = m_NonSelectedColor;
        }

        private void ShowClearCacheDialog()
        {

            // ClearCache is passed as the message box callback, so the cache is not cleared by
            // this click itself, only through the message box.
            m_MessageBox.Init(
                m_LocalizationController.GetLocalizationText("title_clear_cache"),
                m_LocalizationController.GetLocalizationText("txt_clear_cache"),
                m_SettingsController.ClearCache
            );
        }
    }
}
