/*
 * Transfer shape of one file-system entry with its metadata. Items nests child entries of the same
 * type, so a folder entry can carry its whole tree. LastModified may be absent.
 */
using CalraTo.FileManagement.CalraToFiles.Enums;
using CalraTo.FileManagement.CalraToFiles.Models;
using System;
using System.Collections.Generic;

namespace CalraTo.FileManagement.CalraToFiles.Dto
{
    public class FileSystemDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Store { get; set; }
        public string Extension { get; set; }
        public string Path { get; set; }
        public FileTypes Type { get; set; }
        public int Version { get; set; }
        public List<ConversionInfoDto> Convertions { get; set; }
        public List<FileSystemDto> Items { get; set; }
        public DateTimeOffset? LastModified { get; set; }
        public FileSettingsModel Settings { get; set; }
    }
}
