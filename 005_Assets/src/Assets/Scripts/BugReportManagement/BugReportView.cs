/*
 * Bug report panel with a description field and Send and Close buttons. Sending hides the panel
 * and shows a loading object. It subscribes to ApiManager's static completion and error events for
 * the duration of the send and awaits the controller. It then hides the loading object and
 * unsubscribes. The event handlers show a localized success or error message box.
 */
using DependencyInjectionFramework;
using CalraTo.Api;
using CalraTo.LocalizationManagement;
using CalraTo.Utils;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.BugReportManagement
{
    public class BugReportView : BaseInjectingMonoBehaviour
    {
        #region SERIALIZED FIELDS
        [SerializeField] private InputField m_InputDescription;
        [SerializeField] private Button m_BtnSendBugReport;
        [SerializeField] private Button m_BtnCloseWindow;
        [SerializeField] private GameObject m_LoadingObject;
        [SerializeField] private MessageBoxView m_MessageBox;
        #endregion

        #region DEPENDENCIES
        private IBugReportController m_BugReportController;
        private ILocalizationController m_LocalizationController;

        #endregion

        #region INITIALIZATION
        public override void InitializeDependencies()
        {
            InjectDependencies<IBugReportController, ILocalizationController>();
            m_BugReportController = Dependencies<IBugReportController>();
            m_LocalizationController = Dependencies<ILocalizationController>();
        }

        protected override void Awake()
        {
            base.Awake();
            m_BtnSendBugReport.onClick.AddListener(()=> 
            {
                SendBugReport();
            });
            m_BtnCloseWindow.onClick.AddListener(()=>
            {
                gameObject.SetActive(false);
            });
        }

        /// <summary>
        /// Clears the description each time the panel is shown, so an earlier report's text is
        /// never resent.
        /// </summary>
        private void OnEnable()
        {
            m_InputDescription.text = "";
        }

        #endregion

        /// <summary>
        /// The handlers are attached before the await so events raised during the upload are
        /// caught, and detached after so later sends elsewhere do not open this message box. Hiding
        /// the panel does not stop this async method. If the controller returns early, for example
        /// while offline, the loading object is hidden and no message is shown.
        /// </summary>
        private async void SendBugReport()
        {
            Debug.Log($"BugReport - Sending bug report");
            ApiManager.OnSendBugReportCompleted += HandleOnSendBugReportCompleted;
            ApiManager.OnSendBugReportError += HandleOnSendBugReportError;
            gameObject.SetActive(false);
            m_LoadingObject?.SetActive(true);
            await m_BugReportController.SendBugReportAsync(m_InputDescription.text);
            m_LoadingObject?.SetActive(false);
            ApiManager.OnSendBugReportCompleted -= HandleOnSendBugReportCompleted;
            ApiManager.OnSendBugReportError -= HandleOnSendBugReportError;
        }

        /// <summary>
        /// Uses the same title key as the success case and the "txt_bug_report_error" body text.
        /// </summary>
        private void HandleOnSendBugReportError(object sender, string e)
        {
            m_LoadingObject?.SetActive(false);
            m_MessageBox.Init(m_LocalizationController.GetLocalizationText("title_bug_report"),
                m_LocalizationController.GetLocalizationText("txt_bug_report_error"), null);
        }

        private void HandleOnSendBugReportCompleted()
        {
            m_LoadingObject?.SetActive(false);
            m_MessageBox.Init(m_LocalizationController.GetLocalizationText("title_bug_report"),
                m_LocalizationController.GetLocalizationText("txt_bug_report_success"), null);
            Debug.Log($"BugReport - The bug report was successfully sent.");
        }
    }
}
