/*
 * Screen that lists the user's remote files and lets the user pick which ones to share. Start
 * wires the buttons, fetches the files and builds one RemoteFileView per file. Files named in any
 * pending shared content are selected in advance. A static RemoteFileView.SelectionChanged event,
 * subscribed while enabled, runs OnSelectionChange. That method recounts selections, enables or
 * dims the share button, shows the cancel button and syncs the select-all toggle. Other code can
 * read the chosen files through the public getters.
 */
using System.Collections.Generic;
using DependencyInjectionFramework;
using CalraTo.SceneManagement;
using CalraTo.SearchEngine.Views;
using CalraTo.ShareFilesManagement.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.ShareFilesManagement.Views
{
    public class ShareFilesView : BaseInjectingMonoBehaviour
    {
        [SerializeField] private GameObject m_RemoteFilePrefab;
        [SerializeField] private Transform m_RemoteFilesContent;

        [SerializeField] private Button m_BtnBack;
        [SerializeField] private Button m_BtnShareFiles;

        [SerializeField] private GameObject m_ShareFilesDialog;
        [SerializeField] private GameObject m_OfflineWarningObject;
        [SerializeField] private Text m_TxtSelectedFiles;
        [SerializeField] private GameObject m_LoadingDialog;
        [SerializeField] private Button m_BtnSearch;
        [SerializeField] private GameObject m_MainHeaderObject;
        [SerializeField] private RemoteFilesSearchEngineView m_SearchView;
        [SerializeField] private Toggle m_TglSelectAll;
        [SerializeField] private Button m_BtnCancelSending;

        /// <summary>
        /// Cached by OnSelectionChange for GetSelectedFilesCount.
        /// </summary>
        private int m_SelectedFilesCount;
        
        private ISceneManager m_SceneManager;
        private IRemoteFilesController m_RemoteFilesController;
        /// <summary>
        /// One entry per file, in the order the controller returned them. It is the single source
        /// for counts and selected ids.
        /// </summary>
        private List<RemoteFileView> m_RemoteFileViews = new List<RemoteFileView>();
        
        public override void InitializeDependencies()
        {
            InjectDependencies<ISceneManager, IRemoteFilesController>();
            
            m_SceneManager = Dependencies<ISceneManager>();
            m_RemoteFilesController = Dependencies<IRemoteFilesController>();
        }

        private async void Start()
        {
            // Stays visible until the file list is built and the counts are set.
            m_LoadingDialog.SetActive(true);
            m_BtnBack.onClick.AddListener(() =>
            {
                m_SceneManager.LoadSceneAsync(m_SceneManager.GetPreviousScene());
            });
            m_BtnShareFiles.onClick.AddListener(() =>
            {
                m_ShareFilesDialog.SetActive(true);
            });
            m_BtnSearch.onClick.AddListener(() =>
            {
                ShowSearch(true);
            });

            m_SearchView.CloseSearchingEvent += HandleCloseSearching;

            m_TglSelectAll.onValueChanged.AddListener(value =>
            {
                SelectAllFiles(value);
            });

            // Drops the pending shared content, then leaves for FilesScreen.
            m_BtnCancelSending.onClick.AddListener(() =>
            {
                m_RemoteFilesController.GetShareFilesConnector()?.ClearSharedContent();
                m_SceneManager.LoadSceneAsync("FilesScreen");
            });
            
            InitRemoteFiles(await m_RemoteFilesController.GetRemoteFilesAsync());
            // Called directly so the button, toggle and counter reflect the preselection even with
            // no selection event.
            OnSelectionChange();
            m_LoadingDialog.SetActive(false);
        }

        private void InitRemoteFiles(List<RemoteFile> remoteFiles)
        {
            // Null when no share is pending, and then nothing is preselected.
            var sharedContent = m_RemoteFilesController.GetShareFilesConnector()?.GetSharedContent();

            List<RemoteFileView> selectedFileViews = new List<RemoteFileView>();
            
            for (int i = 0; i < remoteFiles.Count; i++)
            {
                var fileView = Instantiate(m_RemoteFilePrefab, m_RemoteFilesContent)
                    .GetComponent<RemoteFileView>();
                fileView.Initialize(remoteFiles[i]);
                if (sharedContent != null)
                {
                    var idContents = sharedContent.GetIdContents();
                    for (var j = 0; j < idContents.Length; j++)
                    {
                        if (remoteFiles[i].Id == idContents[j])
                        {
                            selectedFileViews.Add(fileView);
                        }
                    }
                }
                
                
                m_RemoteFileViews.Add(fileView);
            }

            // Selection runs only after the loop, when every view is already in m_RemoteFileViews,
            // so any count taken then sees the full total.
            if (selectedFileViews.Count > 0)
            {
                for (int i = 0; i < selectedFileViews.Count; i++)
                {
                    selectedFileViews[i].SelectFile();
                }
            }
        }

        public int GetSelectedFilesCount()
        {
            return m_SelectedFilesCount;
        }

        void OnSelectionChange()
        {
            // With 2 of 5 selected, the share button is enabled, the cancel button is hidden and
            // the toggle is untouched, since not all are selected.
            GetSelectedFilesInfo(out int selected, out int total);

            if (selected > 0)
            {
                UpdateButton(m_BtnShareFiles, true);
                m_BtnCancelSending.gameObject.SetActive(false);
                if (selected == total)
                {
                    // Setting isOn raises the toggle's onValueChanged, which runs
                    // SelectAllFiles(true); every file is already selected at this point.
                    m_TglSelectAll.isOn = true;
                }
            }
            else
            {
                UpdateButton(m_BtnShareFiles, false);
                // The cancel button appears only when nothing is selected and a pending share
                // exists.
                if (m_RemoteFilesController.GetShareFilesConnector().GetSharedContent() != null)
                {
                    m_BtnCancelSending.gameObject.SetActive(true);
                }

                // Also raises onValueChanged, which runs SelectAllFiles(false) while none are
                // selected.
                m_TglSelectAll.isOn = false;
            }
            
            m_SelectedFilesCount = selected;
            UpdateText(selected, total);
        }

        void UpdateButton(Button button, bool enable)
        {
            // Skips the work when the button is already in the wanted state.
            if (button.interactable == enable)
                return;

            if (enable)
            {
                button.interactable = true;
                Text text = button.GetComponentInChildren<Text>();
                text.color = new Color(text.color.r, text.color.g, text.color.b, 1);
            }
            else
            {
                button.interactable = false;
                Text text = button.GetComponentInChildren<Text>();
                // A disabled button keeps its label colour but at half opacity, and enabling
                // restores full opacity.
                text.color = new Color(text.color.r, text.color.g, text.color.b, 0.5f);
            }
        }

        void UpdateText(int selectedCount, int totalCount)
        {
            if(m_TxtSelectedFiles == null)
                return;
            
            // For 2 of 5 selected, the text shows "2/5".
            m_TxtSelectedFiles.text = selectedCount + "/" + totalCount;
        }

        void GetSelectedFilesInfo(out int selectedCount, out int totalCount)
        {
            selectedCount = 0;
            totalCount = m_RemoteFileViews.Count;

            for (int i = 0; i < m_RemoteFileViews.Count; i++)
            {
                if (m_RemoteFileViews[i].IsSelected())
                {
                    selectedCount++;
                }
            }
        }

        void OnEnable()
        {
            // The event is static, so it is removed on disable so that an inactive or destroyed
            // view no longer receives it.
            RemoteFileView.SelectionChanged += OnSelectionChange;
        }

        void OnDisable()
        {
            RemoteFileView.SelectionChanged -= OnSelectionChange;
        }

        /// <summary>
        /// Ids come back in list order. The array is empty when nothing is selected.
        /// </summary>
        public int[] GetSelectedRemoteFilesIds()
        {
            List<int> selectedIds = new List<int>();

            for (int i = 0; i < m_RemoteFileViews.Count; i++)
            {
                if (m_RemoteFileViews[i].IsSelected())
                {
                    selectedIds.Add(m_RemoteFileViews[i].GetRemoteFile().Id);
                }
            }

            return selectedIds.ToArray();
        }

        public RemoteFile[] GetSelectedRemoteFiles()
        {
            List<RemoteFile> selectedFiles = new List<RemoteFile>();

            for (int i = 0; i < m_RemoteFileViews.Count; i++)
            {
                if (m_RemoteFileViews[i].IsSelected())
                {
                    selectedFiles.Add(m_RemoteFileViews[i].GetRemoteFile());
                }
            }

            return selectedFiles.ToArray();
        }

        public void SelectRemoteFile(RemoteFile file)
        {
            for (int i = 0; i < m_RemoteFileViews.Count; i++)
            {
                // Matches by reference, so only the exact RemoteFile instance held by a view is
                // selected.
                if (m_RemoteFileViews[i].GetRemoteFile() == file)
                {
                    m_RemoteFileViews[i].SelectFile();
                }
            }
        }

        private void ShowSearch(bool show)
        {
            // The search view and the main header take turns being visible.
            m_SearchView.gameObject.SetActive(show);
            m_MainHeaderObject.SetActive(!show);
        }

        private void HandleCloseSearching()
        {
            ShowSearch(false);
        }

        private void SelectAllFiles(bool newValue)
        {
            for (int i = 0; i < m_RemoteFileViews.Count; i++)
            {
                if(newValue)
                    m_RemoteFileViews[i].SelectFile();
                else
                    m_RemoteFileViews[i].DeselectFile();

            }
        }

        protected override void OnDestroy()
        {
            // Removes the subscription to the search view made in Start.
            m_SearchView.CloseSearchingEvent -= HandleCloseSearching;
            base.OnDestroy();
        }
    }
}
