/*
 * Same members as DownloadManagement.Models.DownloadFileType, but a distinct type.
 */
namespace CalraTo.FileManagement.CalraToFiles.Enums
{
    public enum DownloadFileType
    {
        THUMBNAIL, BACKGROUND, FILE
    }
}
