/*
 * Holds one download's source URL, target path, sizes, flags and callbacks. The constructor fixes
 * the URL, file name and output path, and the remaining members stay settable during the download.
 */
using CalraTo.Http;
using System;
using System.IO;
using UnityEngine;

namespace CalraTo.DownloadManagement.Models
{
    public class DownloadFileModel
    {
        /// <summary>
        /// DownloadFileType here is the enum in this namespace, not the same-named one under
        /// FileManagement.
        /// </summary>
        public DownloadFileType FileType { get; set; }
        public Action<float, long, long> OnProgressChanged { get; set; }
        public Action<ulong> OnDownloadedBytes { get; set; }
        public Action<long> OnFileSizeChanged { get; set; }
        public Action OnDownloadPaused { get; set; }
        public Action OnError { get; set; }
        public string FileUrl { get; private set; }
        public string OutputFilePath { get; private set; }
        public string FileName { get; private set; }
        public long FileSize { get; set; }
        public long DownloadedFileSize { get; set; }
        public long LastDownloadedSize { get; set; }
        public bool Authorized { get; set; }
        public bool IsPriority { get; set; }
        public Action Callback { get; set; }
        public Action OnDownloadStarted { get; set; }
        public BaseHttpRequestWithProgress HttpRequest { get; set; }
        
        public DownloadFileModel(string fileUrl, string outputFolderPath, string fileName, bool isPriority = false)
        {
            FileUrl = fileUrl;
            // Path.Combine("cache", "a.png") gives "cache/a.png" on Unix-like platforms; if
            // fileName is rooted, the folder is dropped.
            OutputFilePath = Path.Combine(outputFolderPath, fileName);
            FileName = fileName;
            IsPriority = isPriority;
        }
    }
}
