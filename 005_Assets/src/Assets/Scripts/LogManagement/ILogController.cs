/*
 * Injectable log store that returns all logs, deletes old ones from the database and announces
 * added logs.
 */
using DependencyInjectionFramework;
using System;
using System.Collections.Generic;
using CalraTo.LogManagement.Models;

namespace CalraTo.LogManagement
{
	public interface ILogController : IInjectable
	{
		event EventHandler<LogEventArgs> OnLogAdded;
		List<LogModel> GetAllLogs ();
		void DeleteOldLogsFromDB();
	}
}
