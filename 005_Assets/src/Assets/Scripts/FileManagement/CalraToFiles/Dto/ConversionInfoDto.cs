/*
 * Describes one conversion of a file: its quality, its size and the converter version.
 */
using CalraTo.FileManagement.CalraToFiles.Enums;

namespace CalraTo.FileManagement.CalraToFiles.Dto
{
    public class ConversionInfoDto
    {
        public FileQualities Quality { get; set; }
        public long Size { get; set; }
        public string ConverterVersion { get; set; }
    }
}
