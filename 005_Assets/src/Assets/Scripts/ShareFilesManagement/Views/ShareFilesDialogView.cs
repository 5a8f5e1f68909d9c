/*
 * Dialog component whose services arrive through the injection base. Send reads the three input
 * fields and the selected file ids, passes them to the share-files connector, then loads
 * FilesScreen. Close only hides the dialog.
 */
using DependencyInjectionFramework;
using CalraTo.SceneManagement;
using CalraTo.ShareFilesManagement.Models;
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.ShareFilesManagement.Views
{
    // The share dialog of ShareFilesView: the chosen files with the message for the recipient go to the meeting's end form.
    public class ShareFilesDialogView : BaseInjectingMonoBehaviour
    {
        [SerializeField] private InputField m_InputTo;
        [SerializeField] private InputField m_InputSubject;
        [SerializeField] private InputField m_InputBody;
        [SerializeField] private Button m_BtnSend;
        [SerializeField] private Button m_BtnClose;

        private ISceneManager m_SceneManager;
        private IRemoteFilesController m_RemoteFilesController;

        public override void InitializeDependencies()
        {
            // The fields are filled right after injection, so they are set once
            // DependencyInjectionService initializes this component.
            InjectDependencies<ISceneManager, IRemoteFilesController>();
            m_SceneManager = Dependencies<ISceneManager>();
            m_RemoteFilesController = Dependencies<IRemoteFilesController>();
        }

        private void Start()
        {
            m_BtnSend.onClick.AddListener(() => { ShareSelectedFiles(); });
            m_BtnClose.onClick.AddListener(() => { gameObject.SetActive(false); });
        }

        private void ShareSelectedFiles()
        {
            // Takes the first ShareFilesView found in the scene; if none is present, this line
            // throws.
            int[] ids = FindObjectOfType<ShareFilesView>().GetSelectedRemoteFilesIds();
            m_RemoteFilesController.GetShareFilesConnector().InsertShareFilesData(new SharedContent(m_InputTo.text, m_InputSubject.text, m_InputBody.text, ids));
            // Not awaited, so the method returns before the scene has loaded.
            m_SceneManager.LoadSceneAsync("FilesScreen");
        }
    }
}
