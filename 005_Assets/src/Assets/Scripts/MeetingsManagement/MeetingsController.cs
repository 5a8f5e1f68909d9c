/*
 * Tracks one in-progress meeting and keeps the local database and server meeting lists in step.
 * StartMeeting records the start time and an optional existing meeting. Presentation entries are
 * then added, and each addition writes a JSON backup row. CloseMeeting turns that state into a
 * stored Meeting, deletes the backup and posts the meeting when online; SaveMeetingFromBackupIfAny
 * recovers a leftover backup at start-up and on login. GetMeetings reads from the database or,
 * online, from the API and merges the result into the database through ProcessMeetingsFromServer,
 * remembering how many rows were shown so SyncDataAsync can push unsynced meetings, reload that
 * many and raise OnMeetingsUpdate.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CalraTo.Api;
using CalraTo.App;
using CalraTo.Data;
using CalraTo.Data.Models.Data;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.Http;
using CalraTo.LocationManagement;
using CalraTo.MeetingsManagement.Models;
using CalraTo.SceneManagement;
using CalraTo.Shared;
using CalraTo.ShareFilesManagement;
using CalraTo.ShareFilesManagement.Models;
using CalraTo.SyncManagement;
using CalraTo.SyncManagement.Interfaces;
using CalraTo.Utils;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using CalraTo.SettingsManagement;
using CalraTo.UserManagement;
using DependencyInjectionFramework;

namespace CalraTo.MeetingsManagement
{	public class MeetingsController : BaseInjectingObject, IMeetingsController
	{
		#region Init
		/// <summary>
		/// Null for an ad hoc meeting, otherwise the existing meeting being held; it picks the
		/// branch CloseMeeting takes and supplies the texts that backups and automatic closing
		/// copy.
		/// </summary>
		public Meeting SourceMeeting { get; private set; }

		private IApiManager m_ApiManager;
		private IUserManager m_UserManager;
		private CalraToDbContext m_DbContext;
		private IHttpService m_HttpService;
		private ISceneManager m_SceneManager;
		private ILocationController m_LocationController;
		private ISyncManager m_SyncManager;
		private IMeetingStatisticsController m_MeetingStatisticsController;
		private IRemoteFilesController m_RemoteFilesController;
		private ISettingsController m_SettingsController;
		private ICalraToFileManager m_CalraToFileManager;
		/// <summary>
		/// Seeded with today's date by the constructor; ProcessMeetingsFromServer appends the start
		/// date of each meeting it newly inserts from the server, without duplicates.
		/// </summary>
		private List<DateTime> m_LoadedDays;
		/// <summary>
		/// True from StartMeeting until CloseMeeting; the application-exit handler writes a backup
		/// only while it is set.
		/// </summary>
		private bool m_IsOpen;
		private DateTimeOffset m_MeetingStartTime;
		/// <summary>
		/// Presentation entries gathered during the current meeting; CloseMeeting clears it at the
		/// end.
		/// </summary>
		private List<PresentationMeeting> m_PresentationMeetings;
		/// <summary>
		/// Rows already shown per list, stored as count + skip (pages of 10 at skip 20 give 30), so
		/// SyncDataAsync can reload all of them from skip 0.
		/// </summary>
		private int m_LoadedPlannedMeetings;
		private int m_LoadedHistoryMeetings;
		/// <summary>
		/// Set when the app is paused and compared on resume to decide whether the meeting is
		/// closed automatically.
		/// </summary>
		private DateTimeOffset m_PausedTime;
		private bool m_IsSyncing;

		/// <summary>
		/// Resolves every service the controller uses; it must run before any other member touches
		/// these fields.
		/// </summary>
		public override void InitializeDependencies ()
		{	base.InjectDependencies<IApiManager, IUserManager, CalraToDbContext, IHttpService, ISceneManager, ILocationController, ISyncManager, IMeetingStatisticsController, IRemoteFilesController, ISettingsController, ICalraToFileManager>();

			m_ApiManager = base.Dependencies<IApiManager>();
			m_UserManager = base.Dependencies<IUserManager>();
			m_DbContext = base.Dependencies<CalraToDbContext>();
			m_HttpService = base.Dependencies<IHttpService>();
			m_SceneManager = base.Dependencies<ISceneManager>();
			m_LocationController = base.Dependencies<ILocationController>();
			m_SyncManager = base.Dependencies<ISyncManager>();
			m_MeetingStatisticsController = base.Dependencies<IMeetingStatisticsController>();
			m_RemoteFilesController = base.Dependencies<IRemoteFilesController>();
			m_SettingsController = base.Dependencies<ISettingsController>();
			m_CalraToFileManager = base.Dependencies<ICalraToFileManager>();
		}

		public event EventHandler<List<Meeting>> OnMeetingsUpdate;

		/// <summary>
		/// Recovers a pending backup before subscribing to login, so later logins recover backups
		/// too; being async void, its exceptions cannot be awaited by the caller.
		/// </summary>
		public override async void OnInitialized()
		{	await this.SaveMeetingFromBackupIfAny();

			m_UserManager.OnUserLoggedIn += Handle_UserManager_OnUserLoggedIn;
		}

		/// <summary>
		/// Registers with the sync manager without forcing an immediate sync, then tries backup
		/// recovery for the newly logged-in user.
		/// </summary>
		private async void Handle_UserManager_OnUserLoggedIn(object sender, UserManagement.Models.CalraToUserModel e)
		{	RegisterForSync(true, false);

			await this.SaveMeetingFromBackupIfAny();
		}
		#endregion

		#region Constructors

		/// <summary>
		/// Default page size: it is the reload count for non-CRM users and the basis of the
		/// planned/history split in SyncDataAsync.
		/// </summary>
		private int m_LoadedMeetings = 10;

		public MeetingsController()
		{	m_LoadedDays = new List<DateTime>();
			m_LoadedDays.Add(DateTime.Now.Date);
			m_PresentationMeetings = new List<PresentationMeeting>();
		}

		#endregion

		#region Meeting Management

		/// <summary>
		/// With no argument a new ad hoc meeting starts; otherwise the given meeting is continued.
		/// When the file root folder is missing, it first waits for a file sync. The scene load is
		/// not awaited.
		/// </summary>
		public async void StartMeeting(Meeting meeting = null)
		{	if(m_CalraToFileManager.RootFolder == null)
			{	Debug.LogError("[MeetingController]: Root folder is null.");

				await m_CalraToFileManager.SyncDataAsync();
			}

			// From here an application exit writes a backup of the unfinished meeting;
			// CloseMeeting removes this handler.
			CalraToApp.Instance.OnApplicationExit += HandleOnApplicationExit;

			m_IsOpen	= true;

			// This time becomes the stored meeting's Start and is also the key used to find and
			// delete its backup.
			m_MeetingStartTime	= DateTimeOffset.Now;

			SourceMeeting		= meeting;

			m_SceneManager.LoadSceneAsync("FilesScreen");
		}

		private void HandleOnApplicationExit()
		{	if(m_IsOpen == true)
			{	this.SaveMeetingState();
			}
		}

		/// <summary>
		/// Ends the current meeting. With no SourceMeeting it inserts a new local meeting;
		/// otherwise it overwrites the held meeting's texts and times. Either way the meeting is
		/// stored unsynced, posted when online and its backup removed.
		/// </summary>
		public async Task CloseMeeting(string title = null
									  ,string description = null
									  ,string nextSteps = null
									  ,string results = null
									  ,SharedContent sharedFiles = null
									  ,string endTime = null)
		{	CalraToApp.Instance.OnApplicationExit -= this.HandleOnApplicationExit;

			m_IsOpen = false;

			var endDate = DateTimeOffset.Now;

			// A parseable endTime overrides the end, e.g. the paused time passed by
			// AutomaticalyCloseMeeting; null or unparseable text leaves the current time.
			if (endTime != null && DateTimeOffset.TryParse(endTime, out var customEndTime))
				endDate = customEndTime;

			m_MeetingStatisticsController.ClearPresentationMeetings();

			if(SourceMeeting == null) // create new local presentation meeting and sync it to server
			{	var meeting			= new Meeting();

				meeting.Title 		= title;
				meeting.Description	= description;
				meeting.NextSteps	= nextSteps;
				meeting.Results		= results;
				// PIN is the current UTC milliseconds since the epoch and the owner id joined by
				// an underscore, such as "12345_42".
				meeting.MeetingPIN	= $"{DateTime.UtcNow.GetMilisFromEpoch()}_{m_UserManager.ActiveUser.LoginDataId}";
				meeting.Start		= m_MeetingStartTime;
				meeting.StartLocal	= m_MeetingStartTime.LocalDateTime;
				meeting.End			= endDate;
				meeting.EndLocal	= endDate.LocalDateTime;
				meeting.PresentationMeetings	= m_PresentationMeetings;
				meeting.IdOwner		= m_UserManager.ActiveUser.LoginDataId;
				meeting.SharedContent = sharedFiles;
				// Left unsynced so AddUnsyncedLocalMeetingsToServer sends it later if the device
				// is offline now.
				meeting.Synced		= false;

				await m_DbContext.InsertMeetingAsync(meeting);
				// The backup is found by the start time in Unix seconds, the same
				// m_MeetingStartTime that SaveMeetingState wrote it with.
				await m_DbContext.DeleteMeetingBackup(meeting.Start.ToUnixTimeSeconds());

				if(m_HttpService.IsOnline == true)
				{	await m_ApiManager.AddMeetingAsync(meeting);
				}
			}
			else // update existing server meeting
			{	SourceMeeting.Title				= title;
				SourceMeeting.Description		= description;
				SourceMeeting.NextSteps			= nextSteps;
				SourceMeeting.Results			= results;
				SourceMeeting.Start				= m_MeetingStartTime;
				SourceMeeting.StartLocal		= m_MeetingStartTime.LocalDateTime;
				SourceMeeting.End				= endDate;
				SourceMeeting.EndLocal			= endDate.LocalDateTime;
				// A copy, so the Clear at the end of this method leaves the held meeting's list
				// intact.
				SourceMeeting.PresentationMeetings = new List<PresentationMeeting>(m_PresentationMeetings);
				SourceMeeting.SharedContent = sharedFiles;

				// Closing the meeting marks any pending CRM and Salesforce export as completed.
				if(SourceMeeting.CrmExport != null)
				{	SourceMeeting.CrmExport.Completed	= true;
				}

				if(SourceMeeting.SalesforceExport != null)
				{	SourceMeeting.SalesforceExport.Completed = true;
				}

				SourceMeeting.Synced	= false;

				// Saved locally first, then posted with AddMeetingAsync even though the meeting
				// already exists.
				await m_DbContext.UpdateMeetingAsync(SourceMeeting);

				if(m_HttpService.IsOnline == true)
				{	await m_ApiManager.AddMeetingAsync(SourceMeeting);
				}

				await m_DbContext.DeleteMeetingBackup(SourceMeeting.Start.ToUnixTimeSeconds());
			}

			m_PresentationMeetings.Clear();
		}

		#region Presentation GET
		
		/// <summary>
		/// Reads only the local database. CRM users get separate planned and history lists, other
		/// users one list; returns null when no user is logged in.
		/// </summary>
		public async Task<List<Meeting>> GetDbMeetings(bool planned, int count, int skip)
		{
			if(m_UserManager.ActiveUser == null)
				return null;

			var idOwner = 0;

			idOwner = m_UserManager.ActiveUser.LoginDataId;

			List<Meeting> meetings;

			if(m_UserManager.ActiveUser.LoginData.IsLoggedWithCrm == true)
			{
				if (planned)
				{
					m_LoadedPlannedMeetings = count + skip;
					meetings = await m_DbContext.GetPlannedMeetingsAsync(idOwner, count, skip);
				}
				else
				{
					m_LoadedHistoryMeetings = count + skip;
					meetings = await m_DbContext.GetHistoryMeetingsAsync(idOwner, count, skip);
				}
			}
			else
			{	
				m_LoadedMeetings = count + skip;

				meetings = await m_DbContext.GetMeetingsAsync(idOwner, count, skip);
			}


			return meetings;
		}

		/// <summary>
		/// Same split as GetDbMeetings, but online the API list is fetched and merged into the
		/// database before it is returned; offline it falls back to the database.
		/// </summary>
		public async Task<List<Meeting>> GetMeetings(bool planned, int count, int skip)
		{
			if (m_UserManager.ActiveUser == null)
				return null;

			var idOwner = 0;

			idOwner = m_UserManager.ActiveUser.LoginDataId;

			List<Meeting> meetings;

			if (m_UserManager.ActiveUser.LoginData.IsLoggedWithCrm == true)
			{	
					if(m_HttpService.IsOnline == false)
					{	
						if (planned)
						{
							m_LoadedPlannedMeetings = count + skip;
							meetings = await m_DbContext.GetPlannedMeetingsAsync(idOwner, count, skip);
						}
						else
						{
							m_LoadedHistoryMeetings = count + skip;
							meetings = await m_DbContext.GetHistoryMeetingsAsync(idOwner, count, skip);
						}


					}
					else
					{	
						if (planned)
						{	
							m_LoadedPlannedMeetings = count + skip;

							var response = await m_ApiManager.GetMeetingListAsync(planned, idOwner, count, skip);
							
							// Only on the first page (skip 0) does the database context reconcile
							// stored planned meetings against the server list.
							if (skip == 0) await m_DbContext.ChceckPlannedMeetingsAndDeleteOld(idOwner, response);

							meetings = await ProcessMeetingsFromServer(response);
						}
						else
						{	
							m_LoadedHistoryMeetings = count + skip;

							var response = await m_ApiManager.GetMeetingListAsync(planned, idOwner, count, skip);

							meetings = await ProcessMeetingsFromServer(response);
						}

					}

			}
			else
			{	
				m_LoadedMeetings = count + skip;

				if (m_HttpService.IsOnline == false)
				{
					meetings = await m_DbContext.GetMeetingsAsync(idOwner, count, skip);
				}
				else
				{	var response = await m_ApiManager.GetMeetingListAsync(false, idOwner, count, skip);

					meetings = await ProcessMeetingsFromServer(response);
				}

				if (meetings == null)
				{
					return null;
				}
				else return meetings;

			}

			return meetings;
		}

		/// <summary>
		/// Merges a server page into the database and returns the merged meetings, or null for a
		/// null or empty response rather than an empty list.
		/// </summary>
		private async Task<List<Meeting>> ProcessMeetingsFromServer(List<Meeting> response)
		{	
			if(response == null || response.Count == 0)
			{	
				return null;
			}

			var idOwner = 0;

			idOwner = m_UserManager.ActiveUser.LoginDataId;

			// Database window is the page's earliest and latest StartLocal widened by one day each
			// side: meetings on days 10 to 12 query days 9 to 13.
			var lowerDateBound = response.OrderBy(x => x.StartLocal).First().StartLocal - TimeSpan.FromDays(1);
			var upperDateBound = response.OrderBy(x => x.StartLocal).Last().StartLocal + TimeSpan.FromDays(1);

			// check if some fetched meetings aren't in db
			var meetingsInDb = await m_DbContext.GetMeetingsAsync(idOwner, lowerDateBound, upperDateBound);

			var meetings = new List<Meeting>();

			foreach (var itemFromServer in response)
			{
				// Match on local database id first, then on server id; a zero or negative id never
				// matches.
				var itemFromDB = meetingsInDb.FirstOrDefault(x => x.LocalDbId > 0 && x.LocalDbId == itemFromServer.LocalDbId);

				if (itemFromDB == null)
					itemFromDB = meetingsInDb.FirstOrDefault(x => x.Id > 0 && x.Id == itemFromServer.Id);

				if (itemFromDB != null)
				{
					// update PresentationMeetings first
					if (!ReferenceEquals(itemFromDB.PresentationMeetings, itemFromServer.PresentationMeetings))
					{
						itemFromDB.PresentationMeetings = itemFromServer.PresentationMeetings;

						if (itemFromDB.PresentationMeetings != null)
							await m_DbContext.UpdatePresentationMeetingsAsync(itemFromDB);
					}

					// On a changed etag the server object replaces the local one but keeps the
					// local database id and any existing CRM event id.
					if (itemFromDB.etag != itemFromServer.etag)
					{	
						var localDbId = itemFromDB.LocalDbId;
						var crmEventId = itemFromDB.CrmEventId != null ? itemFromDB.CrmEventId : itemFromServer.CrmEventId;

						// From here itemFromDB is the server object, so the checks below read and
						// change that object.
						itemFromDB						= itemFromServer;

						itemFromDB.LocalDbId			= localDbId;
						itemFromDB.CrmEventId			= crmEventId;

						await m_DbContext.UpdateAsync(itemFromDB);
					}

					// A match that was stored unsynced is now on the server, so it is marked
					// synced; the CRM comparison runs only for matches already synced.
					if(itemFromDB.Synced == false)
					{	// change Synced flag, when meeting is saved in database
						itemFromDB.Synced = true;

						await m_DbContext.UpdateAsync(itemFromDB);
					}
					else if(itemFromServer.CrmExport != null) // for older meetings
					{	var changed		= false;

						if(itemFromDB.CrmEventId != itemFromServer.CrmExport.Id)
						{	itemFromDB.CrmEventId		= itemFromServer.CrmExport.Id;

							changed						= true;
						}

						// When the local copy has no CRM export, the server's is adopted and a new
						// export row is inserted, taking WhatId and WhoId from its data only when
						// those keys hold non-null values.
						if(itemFromDB.CrmExport == null)
						{	itemFromDB.CrmExport		= itemFromServer.CrmExport;
							Debug.Log("Missing Crm export in local table for meeting: " + itemFromDB.Title + "(" + itemFromDB.Id + ")");
							var export					= new CrmExportTable();

							export.Completed			= itemFromDB.CrmExport.Completed;
							export.EventId				= itemFromDB.CrmEventId;
							export.LocalDbId			= 0;
							export.MeetingId			= itemFromDB.Id;
							export.MeetingLocalDbId		= itemFromDB.LocalDbId;
							export.Provider				= itemFromDB.CrmExport	.Provider;

							if(itemFromDB.CrmExport.Data != null)
							{	if(itemFromDB.CrmExport.Data.ContainsKey("WhatId") == true && itemFromDB.CrmExport.Data["WhatId"] != null)
								{	export.WhatId		= itemFromDB.CrmExport.Data["WhatId"].ToString();
								}

								if(itemFromDB.CrmExport.Data.ContainsKey("WhoId") == true && itemFromDB.CrmExport.Data["WhoId"] != null)
								{	export.WhoId		= itemFromDB.CrmExport.Data["WhoId"].ToString();
								}
							}

							await m_DbContext.InsertAsync(export);
						}


						if(itemFromDB.CrmExport.Completed != itemFromServer.CrmExport.Completed)
						{	
							itemFromDB.	CrmExport.Completed	= itemFromServer.CrmExport.Completed;

							changed						= true;
						}

						if(itemFromDB.Start != itemFromServer.Start)
						{	
							itemFromDB.Start			= itemFromServer.Start;
							itemFromDB.StartLocal		= itemFromServer.StartLocal;

							changed						= true;
						}

						if(itemFromDB.End != itemFromServer.End)
						{
							itemFromDB.End				= itemFromServer.End;
							itemFromDB.EndLocal			= itemFromServer.EndLocal;

							changed						= true;
						}

						if(itemFromDB.Title != itemFromServer.Title)
						{	
							itemFromDB.Title			= itemFromServer.Title;

							changed						= true;
						}

						if(itemFromDB.Description != itemFromServer.Description)
						{	
							itemFromDB.Description		= itemFromServer.Description;

							changed						= true;
						}


						if(changed == true)
						{	
							await m_DbContext.UpdateAsync(itemFromDB);
						}
					}

					// Keyed by local database id: a later match with the same id replaces the
					// earlier entry in place.
					var meetingToUpdate = meetings.FirstOrDefault(x => x.LocalDbId == itemFromDB.LocalDbId);

					if (meetingToUpdate == null)
						meetings.Add(itemFromDB);
					else
					{
						var index = meetings.IndexOf(meetingToUpdate);
						meetings[index] = itemFromDB;
					}
				}
				else // none item in db, fresh item from api
				{
					// A meeting unknown locally is stored as already synced and returned unless an
					// entry with the same positive server id is already in the list.
					itemFromServer.Synced = true;
					await m_DbContext.InsertMeetingAsync(itemFromServer);

					if(meetings == null)
					{	meetings	= new List<Meeting>();
					}

					if (!m_LoadedDays.Contains(itemFromServer.StartLocal.Date))
						m_LoadedDays.Add(itemFromServer.StartLocal.Date);

					if (meetings.Count > 0)
					{
						if (meetings.FirstOrDefault(x => x.Id > 0 && x.Id == itemFromServer.Id) == null)
						{
							meetings.Add(itemFromServer);
						}
					}
					else
					{
						meetings.Add(itemFromServer);
					}
				}
			}

			return meetings;
		}
		#endregion

		/// <summary>
		/// The setting gives minutes in background before a meeting is closed; zero or less
		/// disables the check. With 60, a pause at 10:00 and resume at 11:05, 10:00 + 60 min is
		/// before 11:05, so the meeting closes with the paused time as its end, or the home screen
		/// loads when no presentation was recorded.
		/// </summary>
		public async void OnApplicationPaused(bool isPauseInvoked)
		{
			var automaticalyCloseMeetingMinutes = m_SettingsController.GetSetting("automaticaly-close-meetings").GetInt();

			if (automaticalyCloseMeetingMinutes > 0)
			{
				if (isPauseInvoked == true)
				{
					m_PausedTime = DateTimeOffset.Now;
					Debug.Log($"Application paused - saving actual time: {m_PausedTime}");
					return;
				}
				else
				{
					Debug.Log($"Application unpaused - actual time: {DateTimeOffset.Now}");

					if (m_PausedTime.AddMinutes(automaticalyCloseMeetingMinutes) < DateTimeOffset.Now)
					{
						Debug.Log($"Closing meeting after 1 hour at background");

						// AutomaticalyCloseMeeting is async void and is not awaited here.
						if (IsPresentationMeetingCreated())
							AutomaticalyCloseMeeting(m_PausedTime.ToString());
						else
							await m_SceneManager.LoadSceneAsync("HomeScreen");
					}
				}
			}
		}

		/// <summary>
		/// Does nothing while no presentation is recorded. It keeps the held meeting's texts, or
		/// empty strings for an ad hoc one, and passes no shared content. It then clears the
		/// share-files connector and returns to the home screen.
		/// </summary>
		public async void AutomaticalyCloseMeeting(string endTime)
		{
			if(m_PresentationMeetings == null || m_PresentationMeetings.Count == 0)
			{	return;
			}

			var title			= "";
			var description		= "";
			var nextSteps		= "";
			var results			= "";

			if(SourceMeeting != null)
			{	title			= SourceMeeting.Title;
				description		= SourceMeeting.Description;
				nextSteps		= SourceMeeting.NextSteps;
				results			= SourceMeeting.Results;
			}

			await this.CloseMeeting(title, description, nextSteps, results, null, endTime);

			m_RemoteFilesController.
				GetShareFilesConnector().
				Clear();

			await m_SceneManager.LoadSceneAsync("HomeScreen");
		}
		
		#region Network
		/// <summary>
		/// Sends every meeting stored as unsynced for the active user; one with no etag is added,
		/// one with an etag is updated. Offline it returns at once.
		/// </summary>
		private async Task AddUnsyncedLocalMeetingsToServer ()
		{
			if (m_HttpService.IsOnline == false)
			{
				return;
			}

			Debug.Log("Kontroluji, zda nejsou meetingy pro odeslani na server, vytvorene v offline rezimu nebo upravene a neodeslane");

			var unsyncedMeetings = await m_DbContext.GetUnsyncedMeetingsAsync(m_UserManager.ActiveUser.LoginData.ID);

			if (unsyncedMeetings.Count > 0)
			{	Debug.Log($"Meetingů k odeslání/updatu na server je " + unsyncedMeetings.Count);

				foreach(var meeting in unsyncedMeetings)
				{	if(meeting.etag == null)
					{	await m_ApiManager.AddMeetingAsync(meeting);
					}
					else
					{	await m_ApiManager.UpdateMeetingAsync(meeting);
					}
				}
			}
		}
		#endregion 
		#endregion

		/// <summary>
		/// Entries already in the list are not added twice; a backup is written either way.
		/// </summary>
		public void AddPresentationMeeting(PresentationMeeting item)
		{	Debug.Log("MeetingManager: AddPresentationMeeting " + m_PresentationMeetings.Contains(item));

			if (!m_PresentationMeetings.Contains(item))
				m_PresentationMeetings.Add(item);

            SaveMeetingState();
		}

		/// <summary>
		/// Items that are not PresentationMeeting are skipped. Each kept entry gets the active user
		/// as owner, its duration and the current location, or null when location is unavailable.
		/// </summary>
		public void AddPresentationMeetingsFromViewer(System.Collections.ICollection meetings)
		{	var presentationMeetings = new List<PresentationMeeting>();

			foreach (var meeting in meetings)
			{	if (meeting is PresentationMeeting)
				{	var prezentationMeeting			= (meeting as PresentationMeeting);

					if(m_UserManager.ActiveUser != null)
					{	prezentationMeeting.IdOwner		= m_UserManager.ActiveUser.LoginDataId;
					}

					// The cast truncates: a span of 90.7 seconds is stored as 90.
					prezentationMeeting.DurationInSeconds = (int)(prezentationMeeting.End - prezentationMeeting.Start).TotalSeconds;
					prezentationMeeting.Location	= m_LocationController.CanGetLocation() ? m_LocationController.GetLocationDto() : null;

					presentationMeetings.Add(prezentationMeeting);
				}
			}

			// An empty current list is replaced by the new list; otherwise only entries not
			// already present are appended.
			if (m_PresentationMeetings == null || m_PresentationMeetings.Count == 0)
			{	
				m_PresentationMeetings = presentationMeetings;
			}
			else
			{
				foreach (var i in presentationMeetings)
				{
					if (!m_PresentationMeetings.Contains(i))
						m_PresentationMeetings.Add(i);
				}
			}

            SaveMeetingState();
		}

        /// <summary>
        /// Writes a snapshot of the open meeting, ending now, as a JSON backup row, serialized on
        /// the thread pool. Only serialization and insertion are inside the try; the fields above
        /// need a logged-in user.
        /// </summary>
        private async void SaveMeetingState()
        {
			var endTime = DateTimeOffset.Now;

            var meeting						= new Meeting();
            meeting.MeetingPIN				= $"{DateTime.UtcNow.GetMilisFromEpoch()}_{m_UserManager.ActiveUser.LoginDataId}";
            meeting.Start					= m_MeetingStartTime;
            meeting.StartLocal				= m_MeetingStartTime.LocalDateTime;
            meeting.End						= endTime;
            meeting.EndLocal				= endTime.LocalDateTime;
            // Copied so later additions to the live list do not alter the snapshot.
            meeting.PresentationMeetings	= new List<PresentationMeeting>(m_PresentationMeetings);
			meeting.SalesforceExport		= SourceMeeting?.SalesforceExport;
			meeting.IdOwner					= m_UserManager.ActiveUser.LoginDataId;
			meeting.Synced					= false;

			if(SourceMeeting != null)
			{	
				meeting.Title				= SourceMeeting.Title;
				meeting.Description			= SourceMeeting.Description;
				meeting.NextSteps			= SourceMeeting.NextSteps;
				meeting.Results				= SourceMeeting.Results;
			}

			try 
			{	var jsonData = await Task.Run(() => JsonConvert.SerializeObject(meeting));
				var backUp = new MeetingBackup(meeting.Start, jsonData);
				await m_DbContext.InsertMeetingBackupAsync(backUp);
			}
			catch (Exception ex)
			{	Debug.LogError($"Error occured while meeting backup: {ex.Message}");
			}
        }

        /// <summary>
        /// Turns a stored backup into a finished, unsynced meeting that ends now. A backup that
        /// fails to deserialize is logged and left in the database, since deletion happens only
        /// after a successful insert.
        /// </summary>
        public async Task SaveMeetingFromBackupIfAny()
        {	
			if(m_UserManager?.ActiveUser == null)
			{	return;
			}

			Debug.Log("Checking for meeting backup to recover.");

			var backedUpMeetingDb				= await m_DbContext.GetMeetinBackup();
			Meeting backedUpMeeting				= null;

            if (backedUpMeetingDb != null)
            {	Debug.Log("Meeting backup found, trying to recover.");

                try
                {	backedUpMeeting				= await Task.Run(() => JsonConvert.DeserializeObject<Meeting>(backedUpMeetingDb.MeetingJson));
                }
                catch (Exception ex)
                {	Debug.LogError($"Error occured while deserializing meeting backup: {ex.Message}");
                }

				if(backedUpMeeting != null)
				{	var endTime						= DateTimeOffset.UtcNow;

					var meeting						= new Meeting();
					meeting.Title					= backedUpMeeting.Title ?? "";
					// A null description yields " Recovered from backup." because string
					// concatenation treats null as empty.
					meeting.Description				= backedUpMeeting.Description + " Recovered from backup.";
					meeting.NextSteps				= backedUpMeeting.NextSteps ?? "";
					meeting.Results					= backedUpMeeting.Results ?? "";
					meeting.MeetingPIN				= $"{DateTime.UtcNow.GetMilisFromEpoch()}_{m_UserManager.ActiveUser.LoginDataId}";
					meeting.Start					= backedUpMeeting.Start;
					meeting.StartLocal				= backedUpMeeting.StartLocal;
					meeting.End						= endTime;
					meeting.EndLocal				= endTime.LocalDateTime;
					meeting.PresentationMeetings	= backedUpMeeting.PresentationMeetings;
					meeting.IdOwner					= backedUpMeeting.IdOwner;
					meeting.SharedContent			= backedUpMeeting.SharedContent;
                    meeting.ClientId                = backedUpMeeting.ClientId;

					var presentationData			= new List<PresentationMeetingDataModel>();

					if (meeting.PresentationMeetings != null)
					{
						foreach (var presentation in meeting.PresentationMeetings)
						{
                            // Each recovered presentation gets the same end as the meeting, and
                            // its statistics and key/value data are reloaded from the database by
                            // its local id.
                            presentation.End = endTime;
                            presentation.EndLocal = endTime.LocalDateTime;

							var statisticsData = await m_DbContext.GetPresentationMeetingStatisticsAsync(presentation.LocalDbId);

							if (statisticsData != null)
							{
								if (presentation.PresentationStatistics == null)
									presentation.PresentationStatistics = new List<PresentationStatistics>();

								foreach (var data in statisticsData)
								{
									presentation.PresentationStatistics.Add(data.ToPresentationStatistics());
								}

								// if there are no statistics recorded with default close action, create last one
								if (!presentation.PresentationStatistics.Any(x => x.Action == Shared.PresentationStatisticsActionsEnum.CloseAction))
								{
									presentation.PresentationStatistics.Add(new PresentationStatistics
									{
										Action = Shared.PresentationStatisticsActionsEnum.CloseAction,
										Date = meeting.End,
										SlideNumber = presentation.PresentationStatistics.LastOrDefault()?.SlideNumber ?? 0
									});
								}
							}

							presentationData = await m_DbContext.GetPresentationMeetingDataAsync(presentation.LocalDbId);

							if (presentationData != null)
							{
								if (presentation.DictionaryData == null)
									presentation.DictionaryData = new Dictionary<string, string>();

								foreach (var data in presentationData)
								{
									// Keys loaded from the database overwrite existing entries
									// with the same key.
									presentation.DictionaryData[data.Key] = data.Value;
								}
							}
						}
					}						

					meeting.Synced					= false;

					await m_DbContext.InsertMeetingAsync(meeting);
					await m_DbContext.DeleteMeetingBackup(meeting.Start.ToUnixTimeSeconds());

					if(m_HttpService.IsOnline == true && m_UserManager.ActiveUser != null)
					{	await m_ApiManager.AddMeetingAsync(meeting);
					}

					Debug.Log("Meeting backup was recovered.");
				}
            }
        }

		public bool IsPresentationMeetingCreated()
		{
			if (m_PresentationMeetings.Count > 0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Adds or removes this controller as a sync target; forceSync is passed to the sync
		/// manager only when registering.
		/// </summary>
		public void RegisterForSync(bool register, bool forceSync = true)
		{	if (register)
			{	m_SyncManager.RegisterSynchronizableObject(this, forceSync);
			}
			else
			{	m_SyncManager.UnregisterSynchronizableObject(this);
			}
		}

		/// <summary>
		/// Offline it returns without syncing. Online it pushes unsynced meetings, downloads remote
		/// files and reloads every row already shown from skip 0.
		/// </summary>
		public async Task SyncDataAsync()
		{	if(m_HttpService.IsOnline == false)
			{	Debug.Log($"[{GetType().Name}]: Not Synced - is offline.");

				m_IsSyncing = false;

				return;
			}

			m_IsSyncing = true;

			try
			{
				await AddUnsyncedLocalMeetingsToServer();

				await m_RemoteFilesController.DownloadRemoteFilesAsync();

				var meetings	= new List<Meeting>();

				if(m_UserManager.ActiveUser.LoginData.IsLoggedWithCrm == true)
				{	if (m_LoadedPlannedMeetings == 0)
					{
						m_LoadedPlannedMeetings = m_LoadedMeetings / 2;
					}
					var plannedMeetings = await this.GetMeetings(true, m_LoadedPlannedMeetings, 0);

					if (m_LoadedHistoryMeetings == 0)
					{
						m_LoadedHistoryMeetings = m_LoadedMeetings - (plannedMeetings?.Count ?? 0);
					}
					var historyMeetings = await this.GetMeetings(false, m_LoadedHistoryMeetings, 0);

					if (historyMeetings != null && historyMeetings.Count > 0)
						meetings.AddRange(historyMeetings);

					if (plannedMeetings != null && plannedMeetings.Count > 0)
						foreach (var plannedMeeting in plannedMeetings)
						{
							// A planned meeting is skipped when one with the same CRM event id is
							// already listed; the ids are compared with ==, so two null ids count
							// as equal.
							if (meetings.FirstOrDefault(x => x.CrmEventId == plannedMeeting.CrmEventId) == null)
								meetings.Add(plannedMeeting);
						}
				}
				else
				{
					var historyMeetings = await this.GetMeetings(false, m_LoadedMeetings, 0);
					if (historyMeetings != null && historyMeetings.Count > 0)
						meetings.AddRange(historyMeetings);
				}

				// No update event is raised when nothing was loaded.
				if(meetings.Count == 0)
				{	m_IsSyncing = false;

					return;
				}

				this.OnMeetingsUpdate?.Invoke(this, meetings);

				Debug.Log($"[{GetType().Name}]: Synced.");

				m_IsSyncing = false;
			}
			finally
			{
				// Resets the flag even when a step above throws.
				m_IsSyncing = false;
			}
		}

		/// <summary>
		/// Marks the meeting unsynced and saves it; when online, every unsynced meeting is pushed,
		/// not only this one.
		/// </summary>
		public async Task UpdateMeeting(Meeting meeting)
		{
			meeting.Synced = false;

			meeting.Changed();

			await m_DbContext.UpdateAsync(meeting);

			if(m_HttpService.IsOnline == true)
			{
				await AddUnsyncedLocalMeetingsToServer();
			}
		}

		/// <summary>
		/// Removes this controller from the sync manager.
		/// </summary>
		public void Dispose()
		{
			m_SyncManager.UnregisterSynchronizableObject(this);
		}

		public bool IsSyncing()
		{
			return m_IsSyncing;
		}
	}
}
