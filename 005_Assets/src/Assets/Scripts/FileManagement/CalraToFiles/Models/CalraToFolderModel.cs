/*
 * A folder model whose state and sizes are derived from its child controllers' models on every
 * read. FileState picks the highest-priority state among the children. DownloadedSize, TotalSize
 * and Size are sums over the children, so progress and sizes roll up through nested folders.
 */
using DependecyInjectionFramework.Utils;
using CalraTo.FileManagement.CalraToFiles.Controllers;
using CalraTo.FileManagement.CalraToFiles.Enums;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.Utils;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CalraTo.FileManagement.CalraToFiles.Models
{
    public class CalraToFolderModel : BaseFileModel
    {
        public List<BaseFileController> Children { get; set; }
        public BackgroundModel Background { get; set; }
        public FilesGridSize GridSize { get; set; }

        public override ObservableProperty<FileStates> FileState
        {
            get
            {
                // Recomputed on each get. The default is COMPLETED, and the priority is
                // DOWNLOADING, then PAUSED, then IN_QUEUE, then ON_DEMAND only when every child is
                // on demand. For example, children in PAUSED and IN_QUEUE give PAUSED, and a null
                // or empty child list gives COMPLETED. Values are written through SetValueSilently
                // rather than Value.
                base.FileState.SetValueSilently(FileStates.COMPLETED);
                if (Children != null && Children.Count > 0)
                {
                    if (Children.Any(x => x.Model.FileState.Value == FileStates.DOWNLOADING))
                    {
                        base.FileState.SetValueSilently(FileStates.DOWNLOADING);
                    }
                    else if (Children.Any(x => x.Model.FileState.Value == FileStates.PAUSED))
                    {
                        base.FileState.SetValueSilently(FileStates.PAUSED);
                    }
                    else if (Children.Any(x => x.Model.FileState.Value == FileStates.IN_QUEUE))
                    {
                        base.FileState.SetValueSilently(FileStates.IN_QUEUE);
                    }
                    else if (Children.All(x => x.Model.FileState.Value == FileStates.ON_DEMAND))
                    {
                        base.FileState.SetValueSilently(FileStates.ON_DEMAND);
                    }
                }
                return base.FileState;
            }
            set
            {
                base.FileState = value;
            }
        }
        public override long DownloadedSize
        {
            get
            {
                // An empty folder reports 0, which also leaves its progress at 0 because the base
                // class treats a zero total specially.
                if (Children == null || Children.Count == 0)
                    return 0;

                long total = 0;

                foreach (var child in Children)
                    total += child.Model.DownloadedSize;

                return total;
            }
        }

        protected override long m_TotalSize
        {
            get
            {
                if (Children == null || Children.Count == 0)
                    return 0;

                long total = 0;

                foreach (var child in Children)
                    total += child.Model.TotalSize;

                return total;
            }
        }
        /// <summary>
        /// Size reads the children's total; a value set is stored in base but not returned.
        /// </summary>
        public override long Size { get => TotalSize; set => base.Size = value; }
    }
}
