/*
 * Keeps a meeting's JSON snapshot in its own table, keyed by start time.
 */
namespace CalraTo.MeetingsManagement.Models
{
    using Data.Attributes;
    using SQLite;
    using System;

    [CalraToDbTable(nameof(MeetingBackup))]
    public class MeetingBackup
    {
        [PrimaryKey, AutoIncrement]
        public int LocalDbId { get; set; }
        public long Start { get; set; }
        public string MeetingJson { get; set; }

        public MeetingBackup()
        {

        }

        public MeetingBackup(DateTimeOffset start, string meetingJson)
        {
            // Unix seconds keep the instant but drop the offset and any fraction of a second.
            Start = start.ToUnixTimeSeconds();
            MeetingJson = meetingJson;
        }
    }
}
