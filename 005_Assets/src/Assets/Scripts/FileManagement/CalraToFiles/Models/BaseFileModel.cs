/*
 * Common base for file and folder models: identity, paths, thumbnail, parent controller, settings,
 * and observable state and progress. DownloadProgress is derived: giving FileDownloadedSize a new
 * value recomputes it as DownloadedSize divided by TotalSize. Subclasses change that result by
 * overriding Size, m_TotalSize or DownloadedSize.
 */
using DependecyInjectionFramework.Utils;
using CalraTo.FileManagement.CalraToFiles.Controllers;
using CalraTo.FileManagement.CalraToFiles.Enums;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.Utils;
using UnityEngine;

namespace CalraTo.FileManagement.CalraToFiles.Models
{
    public abstract class BaseFileModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string StorePath { get; set; }
        public ThumbnailModel Thumbnail { get; set; }
        public bool OnDemand { get; set; }
        public CalraToFolderController Parent { get; set; }
        public int SkinVersion { get; set; }
        public int Store { get; set; }
        public FileSettingsModel Settings { get; set; }
        public FileTypes FileType { get; set; }
        public virtual long Size { get; set; }

        public virtual ObservableProperty<FileStates> FileState { get; set; } = new ObservableProperty<FileStates>();
        public virtual ObservableProperty<float> DownloadProgress { get; private set; } = new ObservableProperty<float>();

        protected virtual long m_TotalSize => Size;
        protected virtual long m_FileDownloadedSize { get; set; }

        public virtual long TotalSize
        {
            get => m_TotalSize;
        }

        public virtual long FileDownloadedSize
        {
            get => m_FileDownloadedSize;
            set
            {
                // Assigning the current value again does not recompute progress.
                if (m_FileDownloadedSize != value)
                {
                    m_FileDownloadedSize = value;
                    CalculateDownloadProgress();
                }
            }
        }
        public virtual long DownloadedSize
        {
            get => FileDownloadedSize;
            set
            {
                FileDownloadedSize = value;
            }
        }

        /// <summary>
        /// Files are identified by Id and other types by StorePath, with an empty string when
        /// StorePath is null.
        /// </summary>
        public string UniqueID
        {
            get => FileType == FileTypes.File ? Id.ToString() : StorePath ?? "";
        }

        public virtual void CalculateDownloadProgress()
        {
            // A zero total reports 0 progress instead of dividing by zero.
            if (TotalSize == 0)
                DownloadProgress.Value = 0;
            else
            {
                // Decimal division keeps the fraction: 250 of 1000 gives 0.25, whereas long
                // division would give 0.
                DownloadProgress.Value = (float)(DownloadedSize / (decimal)TotalSize);
            }
        }
    }
}
