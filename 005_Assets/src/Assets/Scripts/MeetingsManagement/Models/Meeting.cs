/*
 * Defines the meeting record kept in the Meetings table and exchanged as JSON. The attributes
 * split the fields: Ignore keeps shared content, the PIN, presentation meetings and both export
 * objects out of the database, while JsonIgnore keeps the CRM and Salesforce event ids out of
 * JSON. Start and End are stored as given and read back in local time. Views subscribe to
 * OnChanged and are notified only when Changed is called after an edit.
 */
using System.Collections.Generic;

namespace CalraTo.MeetingsManagement.Models
{
	using Data.Attributes;
	using Newtonsoft.Json;
	using CalraTo.ShareFilesManagement.Models;
	using SQLite;
	using System;

	[CalraToDbTable("Meetings")]
	public class Meeting
	{
		public event Action OnChanged;
		public static event EventHandler<Meeting> OnChangedMeeting;
		
		[PrimaryKey]
		[AutoIncrement]
		public int LocalDbId { get; set; }
		public bool Synced { get; set; }
		[JsonProperty("@odata.etag")]
		public string etag { get; set; }
        public int Id { get; set; }
        public string Title { get; set; }
		public string Description { get; set; }
        public string NextSteps { get; set; }
		public string Results { get; set; }
		[Ignore] public string ClientId { get; set; }
		public DateTime StartLocal { get; set; }
		public DateTime EndLocal { get; set; }

		public int IdOwner { get; set; }

		private DateTimeOffset m_Start;
		/// <summary>
		/// The getter converts to the device's local offset, so a value set in UTC reads back as
		/// the same instant with a local offset.
		/// </summary>
		public DateTimeOffset Start
		{
			get
			{
				return m_Start.ToLocalTime();
			}
			set
			{
				m_Start = value;
			}
		}
		private DateTimeOffset m_End;
		public DateTimeOffset End
		{
			get
			{
				return m_End.ToLocalTime();
			}
			set
			{
				m_End = value;
			}
		}

		[Ignore]
		public SharedContent SharedContent { get; set; }
		[Ignore]
		public string MeetingPIN { get; set; }
		[Ignore]
		public ICollection<PresentationMeeting> PresentationMeetings { get; set; }

		[Ignore] 
		public SalesforceExport SalesforceExport { get; set; }
		[JsonIgnore] 
		public string CrmEventId { get; set; }

		[Ignore]
		public CrmExport CrmExport { get; set; }
		[JsonIgnore]
		public string SalesForceEventId { get; set; }
		
		public Meeting()
		{
			// Only a new meeting gets a fresh GUID here; the copy constructor does not run this
			// and keeps the source's ClientId instead.
			ClientId = Guid.NewGuid().ToString();
			PresentationMeetings = new List<PresentationMeeting>();
		}

		/// <summary>
		/// Copies field by field; PresentationMeetings and CrmExport are assigned by reference, so
		/// the copy shares those objects with the source.
		/// </summary>
		public Meeting(Meeting meeting)
		{
			// Start and End are read through their getters, so the copy holds them already
			// converted to local time.
			Start = meeting.Start;
			End = meeting.End;
			StartLocal = meeting.StartLocal;
			EndLocal = meeting.EndLocal;

			Synced = meeting.Synced;
			Title = meeting.Title;
			Description = meeting.Description;
			NextSteps = meeting.NextSteps;
			Results = meeting.Results;
			etag = meeting.etag;
			ClientId = meeting.ClientId;
			IdOwner = meeting.IdOwner;
			Id = meeting.Id;
			LocalDbId = meeting.LocalDbId;
			MeetingPIN = meeting.MeetingPIN;
			PresentationMeetings = meeting.PresentationMeetings;
			CrmEventId = meeting.CrmEventId;
			SalesforceExport = meeting.SalesforceExport;
			CrmExport = meeting.CrmExport;

			SharedContent = meeting.SharedContent;
		}

		/// <summary>
		/// Planned means a CRM export exists and is not completed; a meeting with no CrmExport is
		/// never planned, whatever its SalesforceExport holds.
		/// </summary>
		public bool IsPlanned()
		{
			if (CrmExport != null && !CrmExport.Completed)
			{
				return true;
			}

			return false;
		}
		
		public void Changed()
		{
			OnChanged?.Invoke();
		}
	}
}
