/*
 * sqlite-net row holding one key/value pair for a presentation meeting, linked by that meeting's
 * local id. LocalDbId is assigned on insert.
 */
using CalraTo.Crm.Pipedrive;
using CalraTo.Data.Attributes;
using CalraTo.MeetingsManagement.Models;
using SQLite;

namespace CalraTo.Data.Models.Data
{
    [CalraToDbTable("PresentationMeetingData")]
    public class PresentationMeetingDataModel
    {
        [PrimaryKey, AutoIncrement]
        public int LocalDbId { get; set; }
        public int PresentationMeetingLocalId { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
