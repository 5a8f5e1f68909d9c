/*
 * Per-file settings combining grid size and directory style.
 */
using CalraTo.FileManagement.CalraToFiles.Enums;

namespace CalraTo.FileManagement.CalraToFiles.Models
{
    public class FileSettingsModel
    {
        public FilesGridSize GridSize { get; set; }
        public DirectoryStyleModel Style { get; set; }
    }
}
