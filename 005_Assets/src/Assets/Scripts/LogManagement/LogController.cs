/*
 * Stores every Unity log message in the database. OnInitialized subscribes to
 * Application.logMessageReceived and removes entries older than seven days. Each stored entry is
 * announced through OnLogAdded.
 */
using DependencyInjectionFramework;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CalraTo.Data;
using CalraTo.LogManagement.Models;
using CalraTo.UserManagement;
using UnityEngine;

namespace CalraTo.LogManagement
{
	public class LogController : BaseInjectingObject, ILogController
	{
		/// <summary>
		/// Entries older than this many days are removed at start-up.
		/// </summary>
		private const int LOGS_MAX_AGE_DAYS = 7;

		private CalraToDbContext m_DbContext;
		private IUserManager m_UserManager;

		public event EventHandler<LogEventArgs> OnLogAdded;

		public override void InitializeDependencies()
		{
			InjectDependencies<CalraToDbContext, IUserManager>();
			m_DbContext = Dependencies<CalraToDbContext>();
			m_UserManager = Dependencies<IUserManager>();
		}

		public override void OnInitialized()
		{
			Application.logMessageReceived += HandleLogMessageReceived;
			DeleteOldLogsFromDB();
		}

		/// <summary>
		/// Async void runs once per message, so the insert happens without the caller waiting;
		/// AccountId is null when no user is active.
		/// </summary>
		private async void HandleLogMessageReceived(string condition, string stackTrace, LogType type)
		{
			var log = new LogModel
			{
				EventDate = DateTime.UtcNow,
				LogTypeStr = type.ToString(),
				Message = condition,
				StackTrace = stackTrace,
				AccountId = m_UserManager.ActiveUser?.LoginDataId
			};

			// Handlers are told only when the insert returns a value.
			if (await m_DbContext.InserLogEntryAsync(log) != null)
			{
				OnLogAdded?.Invoke(this, new LogEventArgs(log));
			}
		}

		public List<LogModel> GetAllLogs()
		{
			// Blocks the caller until the query has finished.
			return Task.Run(m_DbContext.GetAllLogsAsync).Result;
		}

		public async void DeleteOldLogsFromDB()
		{
			await m_DbContext.DeletOldLogsAsync(LOGS_MAX_AGE_DAYS);
		}
	}
}
