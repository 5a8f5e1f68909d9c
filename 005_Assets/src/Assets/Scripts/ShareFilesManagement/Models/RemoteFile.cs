/*
 * Database and JSON model of a file held on the server for a user, with its name split into base
 * name and extension.
 */
using System.IO;
using Newtonsoft.Json;
using CalraTo.Data;
using CalraTo.Data.Attributes;
using SQLite;

namespace CalraTo.ShareFilesManagement.Models
{
    [CalraToDbTable("RemoteFiles")]
    public class RemoteFile
    {
        /// <summary>
        /// LocalDbId is the local table key. Id is the file's server id, which ShareFilesView
        /// matches against shared content.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        
        public int LocalDbId { get; set; }
        public int Id { get; set; }
        public string FileName { get; set; }
        public string FileExtension { get; set; }
        public float Size { get; set; }
        /// <summary>
        /// UserId is left out of JSON but still stored in the table.
        /// </summary>
        [JsonIgnore]
        public int UserId { get; set; }

        public RemoteFile()
        {
        }
        
        public RemoteFile(int Id, string Filename, float Size, int UserId)
        {
            this.Id = Id;
            // For "report.pdf", FileName becomes "report" and FileExtension becomes ".pdf".
            this.FileName = Path.GetFileNameWithoutExtension(Filename);
            this.FileExtension = Path.GetExtension(Filename);
            this.Size = Size;
            this.UserId = UserId;
        }
    }
}
