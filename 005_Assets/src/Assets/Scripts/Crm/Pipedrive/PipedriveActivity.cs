/*
 * Json.NET model of one Pipedrive activity, with each property bound to a snake_case JSON key.
 * Value-type fields are nullable so that a missing key leaves null instead of zero or false, and
 * NullValueHandling.Ignore makes Json.NET skip null values in both directions. The Pipedrive
 * provider controller turns an activity into a Meeting using its id, done flag, due date, due
 * time, duration, subject and note.
 */
using System;
using Newtonsoft.Json;
using CalraTo.Utils;

namespace CalraTo.Crm.Pipedrive
{
    public class PipedriveActivity
    {
        /// <summary>
        /// Parameterless constructor that Json.NET can use to create the object before filling its
        /// properties.
        /// </summary>
        public PipedriveActivity()
        {
        }

        /// <summary>
        /// A missing id becomes 0 through GetValueOrDefault in the provider controller. That 0 also
        /// becomes the CRM event id string "0" used for the database lookup.
        /// </summary>
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public int? Id { get; set; }

        [JsonProperty("company_id", NullValueHandling = NullValueHandling.Ignore)]
        public int? CompanyId { get; set; }

        [JsonProperty("user_id", NullValueHandling = NullValueHandling.Ignore)]
        public int? UserId { get; set; }

        /// <summary>
        /// A missing done flag is read as false when the CRM export record is built.
        /// </summary>
        [JsonProperty("done", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Done { get; set; }

        [JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
        public string Type { get; set; }

        [JsonProperty("reference_type", NullValueHandling = NullValueHandling.Ignore)]
        public string ReferenceType { get; set; }

        [JsonProperty("reference_id", NullValueHandling = NullValueHandling.Ignore)]
        public int? ReferenceId { get; set; }

        /// <summary>
        /// Kept as a string. The controller parses it with DateTimeUtils.ParseDateTime and takes
        /// only the year, month and day.
        /// </summary>
        [JsonProperty("due_date", NullValueHandling = NullValueHandling.Ignore)]
        public string DueDate { get; set; }

        /// <summary>
        /// Kept as a string and parsed the same way, but only its hour, minute and second are used.
        /// For example, a due time of 14:30:00 gives a start at 14:30 on the due day.
        /// </summary>
        [JsonProperty("due_time", NullValueHandling = NullValueHandling.Ignore)]
        public string DueTime { get; set; }

        /// <summary>
        /// Must match "HH:mm" exactly to be used as the meeting length, so "01:15" gives 75
        /// minutes. Any other text, including null or a value with seconds, leaves the default
        /// one-hour length.
        /// </summary>
        [JsonProperty("duration", NullValueHandling = NullValueHandling.Ignore)]
        public string Duration { get; set; }

        /// <summary>
        /// Date fields are typed as DateTime?, so Json.NET converts them during deserialization,
        /// unlike the due date and time, which stay strings.
        /// </summary>
        [JsonProperty("add_time", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? AddTime { get; set; }

        [JsonProperty("marked_as_done_time", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? MarkedAsDoneTime { get; set; }

        [JsonProperty("last_notification_time", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? LastNotificationTime { get; set; }

        [JsonProperty("last_notification_user_id", NullValueHandling = NullValueHandling.Ignore)]
        public int? LastNotificationUserId { get; set; }

        [JsonProperty("notification_language_id", NullValueHandling = NullValueHandling.Ignore)]
        public int? NotificationLanguageId { get; set; }

        /// <summary>
        /// Copied to the meeting title. A stored completed meeting with a non-empty title overrides
        /// it.
        /// </summary>
        [JsonProperty("subject", NullValueHandling = NullValueHandling.Ignore)]
        public string Subject { get; set; }

        [JsonProperty("org_id", NullValueHandling = NullValueHandling.Ignore)]
        public int? OrgId { get; set; }

        [JsonProperty("person_id", NullValueHandling = NullValueHandling.Ignore)]
        public int? PersonId { get; set; }

        [JsonProperty("deal_id", NullValueHandling = NullValueHandling.Ignore)]
        public int? DealId { get; set; }

        [JsonProperty("active_flag", NullValueHandling = NullValueHandling.Ignore)]
        public bool? ActiveFlag { get; set; }

        [JsonProperty("update_time", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? UpdateTime { get; set; }

        [JsonProperty("update_user_id", NullValueHandling = NullValueHandling.Ignore)]
        public int? UpdateUserId { get; set; }

        [JsonProperty("gcal_event_id", NullValueHandling = NullValueHandling.Ignore)]
        public int? GcalEventId { get; set; }

        [JsonProperty("google_calendar_id", NullValueHandling = NullValueHandling.Ignore)]
        public string GoogleCalendarId { get; set; }

        [JsonProperty("google_calendar_etag", NullValueHandling = NullValueHandling.Ignore)]
        public string GoogleCalendarEtag { get; set; }

        [JsonProperty("source_timezone", NullValueHandling = NullValueHandling.Ignore)]
        public string SourceTimezone { get; set; }

        [JsonProperty("rec_rule", NullValueHandling = NullValueHandling.Ignore)]
        public string RecRule { get; set; }

        [JsonProperty("rec_rule_extension", NullValueHandling = NullValueHandling.Ignore)]
        public string RecRuleExtension { get; set; }

        [JsonProperty("rec_master_activity_id", NullValueHandling = NullValueHandling.Ignore)]
        public string RecMasterActivityId { get; set; }

        /// <summary>
        /// Copied to the meeting description, with the same override rule as the subject.
        /// </summary>
        [JsonProperty("note", NullValueHandling = NullValueHandling.Ignore)]
        public string Note { get; set; }

        [JsonProperty("created_by_user_id", NullValueHandling = NullValueHandling.Ignore)]
        public int? CreatedByUserId { get; set; }

        [JsonProperty("series", NullValueHandling = NullValueHandling.Ignore)]
        public string Series { get; set; }

        [JsonProperty("org_name", NullValueHandling = NullValueHandling.Ignore)]
        public string OrgName { get; set; }

        [JsonProperty("person_name", NullValueHandling = NullValueHandling.Ignore)]
        public string PersonName { get; set; }

        [JsonProperty("deal_title", NullValueHandling = NullValueHandling.Ignore)]
        public string DealTitle { get; set; }

        [JsonProperty("owner_name", NullValueHandling = NullValueHandling.Ignore)]
        public string OwnerName { get; set; }

        [JsonProperty("person_dropbox_bcc", NullValueHandling = NullValueHandling.Ignore)]
        public string PersonDropboxBcc { get; set; }

        [JsonProperty("deal_dropbox_bcc", NullValueHandling = NullValueHandling.Ignore)]
        public string DealDropboxBcc { get; set; }

        [JsonProperty("assigned_to_user_id", NullValueHandling = NullValueHandling.Ignore)]
        public int? AssignedToUserId { get; set; }
    }
}
