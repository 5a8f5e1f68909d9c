/*
 * Read-only payload of the download progress event: bytes counted so far, total bytes queued and
 * their ratio, all set once by the constructor.
 */
using System;

namespace CalraTo.DownloadManagement
{
    public class DownloadProgressEventArgs : EventArgs
    {
        public long DownloadedSize { get; private set; }
        public long TotalSize { get; private set; }
        public float Progress { get; private set; }
        
        public DownloadProgressEventArgs(long downloadedSize, long totalSize, float progress)
        {
            DownloadedSize = downloadedSize;
            TotalSize = totalSize;
            Progress = progress;
        }
    }
}
