/*
 * Log payload saved as AppLogs.json. It holds the device ID, the app version and one entry per
 * stored log, each with level, message, time, stack trace and optional account.
 */
using System;
using System.Collections.Generic;

namespace CalraTo.BugReportManagement.Models
{
    public class ClientLog
    {
        public int IdDevice { get; set; }

        public List<ClientLogEntry> Items { get; set; }

        public string Version { get; set; }
    }

    public class ClientLogEntry
    {
        public string Level { get; set; }

        public string Message { get; set; }

        public DateTimeOffset EventDate { get; set; }

        public string StackTrace { get; set; }

        public int? IdAccount { get; set; }
    }
}
