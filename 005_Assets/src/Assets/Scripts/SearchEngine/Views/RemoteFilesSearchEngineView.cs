/*
 * Search view over the remote file list from the remote files controller. It creates no new
 * objects for results. After the base view hides all views, it shows again each existing view in
 * the files holder whose remote file is one of the hits.
 */
using CalraTo.ShareFilesManagement;
using CalraTo.ShareFilesManagement.Models;
using CalraTo.ShareFilesManagement.Views;
using CalraTo.SearchEngine.Models;
using CalraTo.SearchEngine.SearchFilters;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CalraTo.SearchEngine.Views
{
    public class RemoteFilesSearchEngineView : BaseSearchEngineView
    {
        private IRemoteFilesController m_RemoteFilesController;

		public override void InitializeDependencies()
        {
            InjectDependencies<IRemoteFilesController>();
            m_RemoteFilesController = Dependencies<IRemoteFilesController>();
        }

        public override void OnInitialized()			
        {
			base.OnInitialized();
        }

        public override void OnEnable()
        {
            base.OnEnable();
            // Null before injection, and in that case OnInitialized builds the filter.
            if(m_RemoteFilesController != null)
            {
                InitSearchFilter();
            }
        }

        public override void InitSearchFilter()
        {
            if(m_Filter == null)
            {
                var settings = new SearchEngineSettings()
                { 
                    UseDiacritism = m_UseDiacritism, 
                    CaseSensitive = m_CaseSensitive,
                    IncludeFoldersInResult = m_IncludeFoldersInResult
				};

                List<RemoteFile> allRemoteFiles = m_RemoteFilesController.GetRemoteFiles();
                m_Filter = new RemoteFileSearchFilter(allRemoteFiles, settings);
			}
            else
            {
                List<RemoteFile> allRemoteFiles = m_RemoteFilesController.GetRemoteFiles();
                // A null list from the controller keeps the filter's previous files rather than
                // emptying them.
                if (allRemoteFiles != null)
                {
					m_Filter.Refresh(allRemoteFiles.OfType<object>().ToList());
				}                
            }

            m_InstancedGOs = GetFiles(m_FilesHolder.transform);
        }

        public override void InstantiateFiles(List<object> files)
        {
            for (int i = 0; i < files.Count; i++)
            {
                var file = files[i] as RemoteFile;
                // Each hit is compared by reference with every view's record, so a view reappears
                // only if it holds the same object the controller returned; the cost is hits times
                // views.
                foreach (var item in m_InstancedGOs)
                {
                    if (item.GetComponent<RemoteFileView>().GetRemoteFile() == file)
                    {
                        item.SetActive(true);
                    }
                }
            }
        }  
    }
}
