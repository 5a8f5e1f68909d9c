/*
 * Search view over every file under the root folder of the local file manager. Each time the view
 * is enabled, it builds or refreshes a file-controller filter from the whole tree. Results are
 * shown as new file views, created in the holder of the current grid or row layout while the
 * existing views stay hidden. Changing the current folder closes the search.
 */
using System.Collections.Generic;
using CalraTo.FileManagement.CalraToFiles.Controllers;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.FileManagement.CalraToFiles.Views;
using CalraTo.SearchEngine.Models;
using CalraTo.SearchEngine.SearchFilters;
using System.Linq;
using UnityEngine;

namespace CalraTo.SearchEngine.Views
{
    public class CalraToFileSearchEngineView : BaseSearchEngineView
    {
        [Space]
        [SerializeField]
        private GameObject m_RowLayoutFilePrefab;
        [SerializeField]
        private GameObject m_RowLayoutFilesHolder;

        private ICurrentFolderController m_CurrentFolderController {
            get;
            set;
        }

        private ICalraToFileManager m_CalraToFileManager;

        private CurrentFolderView m_FilesView;

        public override void InitializeDependencies()
        {
            InjectDependencies<ICalraToFileManager, ICurrentFolderController>();
            m_CalraToFileManager = Dependencies<ICalraToFileManager>();
            m_CurrentFolderController = Dependencies<ICurrentFolderController>();
            // Removed again in OnDestroy, so this subscription lasts for the life of the view.
            m_CurrentFolderController.CurrentFolder.OnValueChanged += HandleOnCurrentFolderChange;
        }

        private void HandleOnCurrentFolderChange(object sender, CalraToFolderController e)
        {
            CloseSearching();
            m_InputSearchField.text = "";
        }

        public override void OnInitialized()
        {
            // Looked up before base.OnInitialized because that calls InitSearchFilter, which reads
            // the layout from this view.
            m_FilesView = FindObjectOfType<CurrentFolderView>();
			base.OnInitialized();
        }

        public void ChangeColor(Color newColor)
        {
            m_BtnClearSearch.image.color = newColor;
            m_BtnCloseSearch.image.color = newColor;
            m_InputSearchField.textComponent.color = newColor;
            m_InputSearchField.caretColor = newColor;
        }

        private void Start()
        {
            m_FilesView = FindObjectOfType<CurrentFolderView>();
        }

        public override void OnEnable()
        {
            base.OnEnable();
            // Null until dependencies are injected, so an enable before that skips the rebuild,
            // and OnInitialized builds the filter then.
            if(m_CalraToFileManager != null)
            {
                InitSearchFilter();
            }
        }

        public async override void InitSearchFilter()
        {
            if(m_Filter == null)
            {
                var settings = new SearchEngineSettings()
                { 
                    UseDiacritism = m_UseDiacritism, 
                    CaseSensitive = m_CaseSensitive,
                    IncludeFoldersInResult = m_IncludeFoldersInResult
				};

                // The whole tree under the root is searched, not just the current folder.
                List<BaseFileController> allFilesInAllFolders = m_CalraToFileManager.GetAllFilesUnderFolder(m_CalraToFileManager.RootFolder);
                m_Filter = new CalraToFileSearchFilter(allFilesInAllFolders, settings);
			}
            else
            {
                List<BaseFileController> allFilesInAllFolders = m_CalraToFileManager.GetAllFilesUnderFolder(m_CalraToFileManager.RootFolder);
                m_Filter.Refresh(allFilesInAllFolders.OfType<object>().ToList());
            }

            // The views to hide come from the holder of the active layout, so the grid and row
            // sets are never mixed.
            if (m_FilesView.IsGridLayout()) 
            {
                m_InstancedGOs = GetFiles(m_FilesHolder.transform);
            }
            else 
            {
                m_InstancedGOs = GetFiles(m_RowLayoutFilesHolder.transform);
            }
        }

        public async override void InstantiateFiles(List<object> files)
        {
            for (int i = 0; i < files.Count; i++)
            {
                var file = files[i] as BaseFileController;
                GameObject instance;
                if (m_FilesView.IsGridLayout())
                {
                    instance = Instantiate(m_FilePrefab, m_FilesHolder.transform);
                }
                else 
                {
                    instance = Instantiate(m_RowLayoutFilePrefab, m_RowLayoutFilesHolder.transform);
                }
                instance.transform.localScale = Vector3.one;
                // Sibling index i places the results first in the holder, in the filter's sorted
                // order, ahead of the hidden original views.
                instance.transform.SetSiblingIndex(i);
                instance.name = file.Model.Name;                
                // Each view is initialized and awaited before the next is created, so results
                // appear one by one.
                await instance.GetComponent<CalraToFileView>().Init(file);
                m_TempFiles.Add(instance);
            }
        }

        public override void CloseSearching()
        {
            base.CloseSearching();
        }

        protected override void OnDestroy()
        {
            // Detaches from the folder-change event attached in InitializeDependencies.
            m_CurrentFolderController.CurrentFolder.OnValueChanged -= HandleOnCurrentFolderChange;
            base.OnDestroy();
        }
    }
}
