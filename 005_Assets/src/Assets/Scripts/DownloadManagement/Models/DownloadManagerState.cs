/*
 * Download manager state: idle, or the kind of item being downloaded.
 */
namespace CalraTo.DownloadManagement.Models
{
    public enum DownloadManagerState
    {
        IDLE,
        DOWNLOADING_THUMBNAIL,
        DOWNLOADING_BACKGROUND,
        DOWNLOADING_FILE,        
    }
}
