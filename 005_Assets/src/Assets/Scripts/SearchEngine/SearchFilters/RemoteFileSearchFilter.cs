/*
 * Runs the same substring search as the local file filter, over remote file records. The search
 * text and each file's name joined with its extension are normalized alike, matched on a
 * background task, and returned sorted by bare file name. There is no folder check, so
 * IncludeFoldersInResult has no effect here.
 */
using CalraTo.ShareFilesManagement.Models;
using CalraTo.SearchEngine.Models;
using CalraTo.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace CalraTo.SearchEngine.SearchFilters
{
	public class RemoteFileSearchFilter : ISearchFilter
	{
		public string FilterText {
			get;
			private set;
		}

		private SearchEngineSettings m_Settings {
			get;
			set;
		}

		private List<RemoteFile> m_AllFiles {
			get;
			set;
		}

		private List<RemoteFile> m_FilteredFiles {
			get;
			set;
		}

		public RemoteFileSearchFilter(List<RemoteFile> files, SearchEngineSettings? settings = null)
		{
			m_AllFiles = files;
			// Null settings give the default struct, with every switch false.
			m_Settings = settings.GetValueOrDefault();
		}

		public async Task<List<object>> Apply(string filterText) 
		{
			if (m_FilteredFiles != null)
			{
				m_FilteredFiles.Clear();
			}
			else
			{
				m_FilteredFiles = new List<RemoteFile>();
			}

			await Task.Run(() =>
			{
				if (!m_Settings.UseDiacritism)
				{
					FilterText = StringUtils.RemoveDiacritism(filterText);
				}
				else
				{
					FilterText = filterText;
				}

				if (!m_Settings.CaseSensitive)
				{
					FilterText = FilterText.ToLower();
				}

				if (m_AllFiles != null && m_AllFiles.Count > 0)
				{
					foreach (var file in m_AllFiles)
					{
						// The matched text is the name plus the extension, so a search can hit the
						// extension alone, while sorting below uses only FileName.
						string fileName = file.FileName + file.FileExtension;
						if (file != null && file.FileName != null)
						{
							if (!m_Settings.UseDiacritism)
							{
								fileName = StringUtils.RemoveDiacritism(fileName);
							}
							if (!m_Settings.CaseSensitive)
							{
								fileName = fileName.ToLower();
							}
							if (fileName.Contains(FilterText))
							{
								m_FilteredFiles.Add(file);
							}
						}
					}
				}
			});

			if(m_FilteredFiles != null)
			{
				return await SortFilteredFiles();
			}
			return null;
		}

		public void Refresh(List<object> files)
		{
			m_AllFiles = files.OfType<RemoteFile>().ToList();
		}

		private async Task<List<object>> SortFilteredFiles()
		{
			List<object> orderedFilteredFiles = null;
			await Task.Run(() =>
			{
				orderedFilteredFiles = m_FilteredFiles.OrderBy(x =>x.FileName).ToList<object>();
			});
			return orderedFilteredFiles;
		}
	}
}
