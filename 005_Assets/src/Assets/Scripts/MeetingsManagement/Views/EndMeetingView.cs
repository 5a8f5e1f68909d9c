/*
 * Shows the end-of-meeting form: four text inputs, a save button and a share-files button. On
 * enable, the form is filled from the share-files connector's stored window info, and the
 * controller's source meeting then overwrites those values when one exists. Share stores the
 * current inputs in the connector before loading the file-links scene, so they can be read back
 * when the form is enabled again. Save hides the form, closes the meeting with the connector's
 * shared content, clears the connector and loads the home scene. While the active scene is
 * "FilesScreen", Tab moves the focus down through the fields.
 */
using DependencyInjectionFramework;
using CalraTo.LocalizationManagement;
using CalraTo.SceneManagement;
using CalraTo.ShareFilesManagement;
using CalraTo.ShareFilesManagement.Models;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CalraTo.MeetingsManagement.Views
{
    public class EndMeetingView : BaseInjectingMonoBehaviour
    {
        [SerializeField] private InputField m_InputMeetingName;
        [SerializeField] private InputField m_InputMeetingDescription;
        [SerializeField] private InputField m_InputMeetingNextSteps;
        [SerializeField] private InputField m_InputMeetingResults;
        [SerializeField] private Button m_BtnSaveMeeting;
        [SerializeField] private Button m_BtnShareFiles;
        [SerializeField] private Text m_TxtShareFilesButton;
        [SerializeField] private Button m_BtnClose;
        [SerializeField] private GameObject m_LoadingObject;

        [SerializeField] private EventSystem m_EventSystem;

        private ISceneManager m_SceneManager;
        private IRemoteFilesController m_RemoteFilesController;
        private ILocalizationController m_LocalizationController;
        private IMeetingsController m_MeetingsController;

        public override void InitializeDependencies()
        {
            InjectDependencies<ISceneManager, IRemoteFilesController, ILocalizationController, IMeetingsController>();
            m_SceneManager = Dependencies<ISceneManager>();
            m_RemoteFilesController = Dependencies<IRemoteFilesController>();
            m_LocalizationController = Dependencies<ILocalizationController>();
            m_MeetingsController = Dependencies<IMeetingsController>();
        }

        /// <summary>
        /// Holds the InputField most recently reached by Tab. It is null when the next selectable
        /// is not an input.
        /// </summary>
        InputField m_Current { get; set; }

        private void Start()
        {
            this.m_BtnClose.onClick.AddListener(() =>
            {
                this.gameObject.SetActive(false);
            });

            this.m_BtnSaveMeeting.onClick.AddListener(() =>
            {
                this.SaveMeeting();
            });

            this.m_BtnShareFiles.onClick.AddListener(() =>
            {
                this.ShareFiles();
            });
        }

        private void Update()
        {
            // Tab navigation runs only when the scene manager reports "FilesScreen" as the active
            // scene.
            if (m_SceneManager.GetActualScene() == "FilesScreen" && Input.GetKeyDown(KeyCode.Tab))
            {
                SelectNext();
            }
        }

        void SelectNext()
        {
            // The next field is the "down" neighbour from Unity UI navigation on the currently
            // selected object, not a separate tab order.
            Selectable next = m_EventSystem.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();

            if (next != null)
            {
                m_Current = next.GetComponent<InputField>();
                if (m_Current != null)
                {
                    // A simulated pointer click activates the InputField for typing. Selecting the
                    // object alone would only highlight it.
                    m_Current.OnPointerClick(new PointerEventData(m_EventSystem));
                }


                m_EventSystem.SetSelectedGameObject(next.gameObject, new BaseEventData(m_EventSystem));
            }
        }

        private void OnEnable()
        {
            // Connector values are applied first, so a non-null SourceMeeting at the next step
            // takes precedence over them.
            if (m_RemoteFilesController.GetShareFilesConnector() != null)
            {
                UpdateShareButtonTextAndInputs();
            }

            if (m_MeetingsController.SourceMeeting != null)
            {
                m_InputMeetingName.text = m_MeetingsController.SourceMeeting.Title;
                m_InputMeetingDescription.text = m_MeetingsController.SourceMeeting.Description;
                m_InputMeetingNextSteps.text = m_MeetingsController.SourceMeeting.NextSteps;
                m_InputMeetingResults.text = m_MeetingsController.SourceMeeting.Results;
            }
        }

        private void UpdateShareButtonTextAndInputs()
        {
            SharedContent sharedContent = m_RemoteFilesController.GetShareFilesConnector()?.GetSharedContent();
            if (sharedContent == null)
            {
                m_TxtShareFilesButton.text = m_LocalizationController.GetLocalizationText("lbl_share_files");
            }
            else
            {
                // The label depends on how many files are shared. A count of 0 or 1 uses key _2_1,
                // 2 to 4 uses _2_2, and 5 or more uses _2_3. For example, 3 files gives "3 "
                // followed by the _2_2 text.
                string buttonText = sharedContent.IdContents.Length + " " + m_LocalizationController.GetLocalizationText("lbl_share_files_dialog_title_2_1");
                if (sharedContent.IdContents.Length > 1 && sharedContent.IdContents.Length < 5)
                {
                    buttonText = sharedContent.IdContents.Length + " " + m_LocalizationController.GetLocalizationText("lbl_share_files_dialog_title_2_2");
                }

                if (sharedContent.IdContents.Length > 4)
                {
                    buttonText = sharedContent.IdContents.Length + " " + m_LocalizationController.GetLocalizationText("lbl_share_files_dialog_title_2_3");
                }
                m_TxtShareFilesButton.text = buttonText;
            }

            // The connector is used here without a null check because OnEnable, the only caller,
            // has already checked that it is non-null.
            m_RemoteFilesController.GetShareFilesConnector().GetMeetingWindowInfo(out string name, out string description, out string nextSteps, out string results);
            m_InputMeetingName.text = name;
            m_InputMeetingDescription.text = description;
            m_InputMeetingNextSteps.text = nextSteps;
            m_InputMeetingResults.text = results;
        }

        private async void SaveMeeting()
        {
            // Hiding the form before the await removes its buttons while the meeting is being
            // closed.
            m_LoadingObject.SetActive(true);
            this.gameObject.SetActive(false);
            await m_MeetingsController.CloseMeeting(m_InputMeetingName.text, m_InputMeetingDescription.text, m_InputMeetingNextSteps.text, m_InputMeetingResults.text,
                m_RemoteFilesController.GetShareFilesConnector().GetSharedContent(), null);
            // Clearing happens only after CloseMeeting completes, because the connector's shared
            // content was passed into that call.
            m_RemoteFilesController.GetShareFilesConnector().Clear();

            await m_SceneManager.LoadSceneAsync("HomeScreen");
        }

        private void ShareFiles()
        {
            // Storing the inputs here lets UpdateShareButtonTextAndInputs restore them through
            // GetMeetingWindowInfo when this view is enabled after returning from the file-links
            // scene.
            m_RemoteFilesController.GetShareFilesConnector().InsertMeetingWindowInfo(m_InputMeetingName.text, m_InputMeetingDescription.text, m_InputMeetingNextSteps.text, m_InputMeetingResults.text);

            // The scene load is started without being awaited.
            this.m_SceneManager.LoadSceneAsync("FileLinksScreen");
        }
    }
}
