/*
 * One presentation meeting, stored as a row of PresentationMeetings and also serialized to JSON.
 * Properties marked [Ignore] are not database columns; only those that also carry JsonIgnore are
 * left out of JSON.
 */
namespace CalraTo.MeetingsManagement.Models
{
	using System;
	using System.Collections.Generic;
	using Data.Attributes;
	using LocationManagement.Models;
	using Newtonsoft.Json;
	using SQLite;

	[CalraToDbTable("PresentationMeetings")]
	public class PresentationMeeting
	{
		/// <summary>
		/// Local row key, used only in the database.
		/// </summary>
		[JsonIgnore] [PrimaryKey] [AutoIncrement]
		public int LocalDbId { get; set; }
		[JsonIgnore] public int MeetingLocalDbId { get; set; }
		public int Id { get; set; }
		public int IdOwner { get; set; }
		public int IdContentMetadata { get; set; }
		public int ContentVersion { get; set; }
		public int IDDevice { get; set; }
		public string FileName { get; set; }
		/// <summary>
		/// Read-only alias of FileName; neither stored nor serialized.
		/// </summary>
		[Ignore] [JsonIgnore] public string File => FileName;
		public DateTimeOffset Start { get; set; }
		public DateTimeOffset End { get; set; }
		public DateTime StartLocal { get; set; }
		public DateTime EndLocal { get; set; }
		public int DurationInSeconds { get; set; }
		/// <summary>
		/// Not stored in the database but still serialized.
		/// </summary>
		[Ignore] public Dictionary<string, string> DictionaryData { get; set; }
		[Ignore] public ContentMetadataInfo ContentMetadata { get; set; }
		[Ignore] public LocationDto Location { get; set; }
		[Ignore] public List<PresentationStatistics> PresentationStatistics { get; set; }

		public PresentationMeeting()
		{
			// A new meeting starts with an empty list, never null.
			PresentationStatistics = new List<PresentationStatistics>();
		}
	}
}
