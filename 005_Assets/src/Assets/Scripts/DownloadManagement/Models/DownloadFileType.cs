/*
 * Kinds of download item: thumbnail, background image or full file.
 */
using CalraTo.ShareFilesManagement.Models;

namespace CalraTo.DownloadManagement.Models
{
    public enum DownloadFileType
    {
        THUMBNAIL,
        BACKGROUND,
        FILE,
    }
}
