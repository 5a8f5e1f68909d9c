/*
 * Injectable, synchronizable meetings service. It fetches meetings from the server or the local
 * database with planned, top and skip paging. It also starts, closes and updates meetings, tracks
 * presentation meetings, and registers with sync.
 */
using System;
using DependencyInjectionFramework;
using System.Threading.Tasks;
using CalraTo.MeetingsManagement.Models;
using System.Collections.Generic;
using CalraTo.SyncManagement.Interfaces;

namespace CalraTo.MeetingsManagement
{
	public interface IMeetingsController : IInjectable, ISynchronizable
	{
		event EventHandler<List<Meeting>> OnMeetingsUpdate;
		Meeting SourceMeeting { get; }

		/// <summary>
		/// top and skip page the results; for example, top 10 with skip 20 asks for the third page
		/// of ten.
		/// </summary>
		Task<List<Meeting>> GetMeetings(bool planned, int top, int skip);
		Task<List<Meeting>> GetDbMeetings(bool planned, int top, int skip);
		void StartMeeting(Meeting meeting = null);
		Task CloseMeeting(string title = null, string description = null, string nextSteps = null, string results = null, ShareFilesManagement.Models.SharedContent sharedFiles = null, string endTime = null);
        Task UpdateMeeting(Meeting meeting);

		void AddPresentationMeeting(PresentationMeeting item);
		void AddPresentationMeetingsFromViewer (System.Collections.ICollection meetings);
		bool IsPresentationMeetingCreated ();

		void RegisterForSync(bool register, bool forceSync = true);
		void OnApplicationPaused (bool isPauseInvoked);
		void AutomaticalyCloseMeeting (string endTime);
		void Dispose();
	}
}
