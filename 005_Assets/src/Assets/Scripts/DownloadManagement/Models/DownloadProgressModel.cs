/*
 * Mutable holder for a progress fraction with downloaded and total byte counts.
 */
namespace CalraTo.DownloadManagement.Models
{
    public class DownloadProgressModel
    {
        public float Progress { get; set; }
        public long DownloadedSize { get; set; }
        public long TotalSize { get; set; }
    }
}
