/*
 * Shows one remote file as a row: its name, a readable size and a localized type label, plus a
 * toggle for selection. Initialize must receive the file before the getters are used, since they
 * read the stored file. Any toggle change, whether from the user or from SelectFile and
 * DeselectFile, raises the static SelectionChanged action shared by every row. Listeners get no
 * row or value with it, so they must query each row's IsSelected themselves.
 */
using System;
using System.IO;
using DependencyInjectionFramework;
using CalraTo.LocalizationManagement;
using CalraTo.ShareFilesManagement.Models;
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.ShareFilesManagement.Views
{
	public class RemoteFileView : BaseInjectingMonoBehaviour
	{
		#region Public variables

		/// <summary>
		/// Static, so one subscription hears changes from every row. It carries no arguments.
		/// </summary>
		public static Action SelectionChanged;

		#endregion

		#region Serialized variables

		[SerializeField] private Text m_TxtFileName = null;
		[SerializeField] private Text m_TxtFileSize = null;
		[SerializeField] private Text m_TxtFileType = null;
		[SerializeField] private Toggle m_TglSelected = null;

		#endregion

		#region Private variables

		private RemoteFile m_RemoteFile { get; set; }
		private ILocalizationController m_LocalizationController { get; set; }

		#endregion

		#region BaseInjectingMonoBehaviour

		public override void InitializeDependencies()
		{
			InjectDependencies<ILocalizationController>();
			m_LocalizationController = Dependencies<ILocalizationController>();
        }
		#endregion

		#region Initialize

		/// <summary>
		/// Must run before GetFileSize or GetRemoteFile, which read the file stored here.
		/// </summary>
		public void Initialize(RemoteFile remoteFile)
		{
			m_RemoteFile = remoteFile;

			m_TxtFileName.text = m_RemoteFile.FileName + m_RemoteFile.FileExtension;
			// The font shrinks by only one point per Initialize call, so a name much wider than
			// the rect may still overflow.
			if (m_TxtFileName.preferredWidth > m_TxtFileName.rectTransform.sizeDelta.x)
			{
				m_TxtFileName.fontSize -= 1;
			}
			// Sizes use decimal units of 1000, formatted with two decimals in the current culture.
			// For example, 999 shows "999 bytes", 1500 shows "1.50 kB" and 2500000 shows "2.50
			// MB".
			if (m_RemoteFile.Size < 1000f)
			{
				m_TxtFileSize.text = m_RemoteFile.Size.ToString() + " bytes";
			}
			else if (m_RemoteFile.Size >= 1000f && m_RemoteFile.Size < 1000000f)
			{
				m_TxtFileSize.text = (m_RemoteFile.Size / 1000f).ToString("0.00") + " kB";
			}
			else
			{
				m_TxtFileSize.text = (m_RemoteFile.Size / 1000000f).ToString("0.00") + " MB";
			}

			// Path.GetExtension takes the last dotted suffix of the joined name. Lowercasing lets
			// ".PDF" match ".pdf". An unlisted or missing extension falls through to the generic
			// file label.
			string extension = Path.GetExtension(m_RemoteFile.FileName + m_RemoteFile.FileExtension).ToLower();

			if (extension == ".pptx" || extension == ".ppt")
			{
				m_TxtFileType.text = m_LocalizationController.GetLocalizationText("lbl_dm_type_presentation");
			}
			else if (extension == ".jpg" || extension == ".png" || extension == ".gif")
			{
				m_TxtFileType.text = m_LocalizationController.GetLocalizationText("lbl_dm_type_image");
			}
			else if (extension == ".mov" || extension == ".mp4" || extension == ".mpeg" || extension == ".flv" || extension == ".avi" || extension == ".wmv")
			{
				m_TxtFileType.text = m_LocalizationController.GetLocalizationText("lbl_dm_type_video");
			}
			else if (extension == ".pdf")
			{
				m_TxtFileType.text = m_LocalizationController.GetLocalizationText("lbl_dm_type_pdf");
			}
			else if (extension == ".doc" || extension == ".docx" || extension == ".xls" || extension == ".xlsx")
			{
				m_TxtFileType.text = m_LocalizationController.GetLocalizationText("lbl_dm_type_document");
			}
			else
			{
				m_TxtFileType.text = m_LocalizationController.GetLocalizationText("lbl_dm_type_file");
			}
		}
		#endregion

		#region Getters

		public float GetFileSize()
		{
			return m_RemoteFile.Size;
		}

		public RemoteFile GetRemoteFile()
		{
			return m_RemoteFile;
		}

		public bool IsSelected()
		{
			return m_TglSelected.isOn;
		}

		#endregion

		#region Public Func

		private void Start()
		{
			// The listener ignores the toggle's new value and only forwards to OnSelectionChanged.
			m_TglSelected.onValueChanged.AddListener((_ => OnSelectionChanged()));
		}

		public void OnSelectionChanged()
		{
			SelectionChanged?.Invoke();
		}

		/// <summary>
		/// Writes only when the state differs, so selecting an already selected row changes
		/// nothing.
		/// </summary>
		public void SelectFile()
		{
			if (!m_TglSelected.isOn) m_TglSelected.isOn = true;
		}

		public void DeselectFile()
		{
			// Same guard as SelectFile, for the opposite state.
			if (m_TglSelected.isOn) m_TglSelected.isOn = false;
		}
		#endregion
	}
}
