/*
 * Immutable data naming one presentation version at a given quality; the constructor sets all
 * three values.
 */
using CalraTo.FileManagement.CalraToFiles.Enums;

namespace CalraTo.FileManagement.CalraToFiles.Models
{
    public class FileInfoModel
    {
        public int PresentationId { get; }
        public int PresentationVersion { get; }
        public FileQualities Quality { get; }

        public FileInfoModel(int presentationID, int presentationVersion, FileQualities quality)
        {
            PresentationId = presentationID;
            PresentationVersion = presentationVersion;
            Quality = quality;
        }
    }
}
