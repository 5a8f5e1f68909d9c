/*
 * File categories: augmented reality, virtual reality or casual.
 */
namespace CalraTo.FileManagement.CalraToFiles.Enums
{
    public enum CalraToFileType
    {
        AR, VR, CASUAL
    }
}
