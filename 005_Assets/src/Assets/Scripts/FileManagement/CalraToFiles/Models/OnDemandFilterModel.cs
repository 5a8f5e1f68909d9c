/*
 * A row in the OnDemandFilter table recording, per user and file, whether the file is on demand.
 * SQLite assigns LocalDbId on insert, and the parameterless constructor lets the library create
 * rows.
 */
using Newtonsoft.Json;
using CalraTo.Data.Attributes;
using SQLite;

namespace CalraTo.FileManagement.CalraToFiles.Models
{
    [CalraToDbTable("OnDemandFilter")]
    public class OnDemandFilterModel
    {
        [PrimaryKey, AutoIncrement]
        public int LocalDbId { get; set; }
        public int FileId { get; set; }
        public string FileName { get; set; }
        public bool OnDemand { get; set; }
        public int UserId { get; set; }

        public OnDemandFilterModel() { }
        public OnDemandFilterModel(int fileId, string fileName, bool onDemand, int userId)
        {
            FileId = fileId;
            FileName = fileName;
            OnDemand = onDemand;
            UserId = userId;
        }
    }
}
