/*
 * One row of the CalraToLogs table: a single log message with its type, stack trace and optional
 * account.
 */
using Newtonsoft.Json;
using System;
using CalraTo.Data.Attributes;
using SQLite;

namespace CalraTo.LogManagement.Models
{
    [CalraToDbTable("CalraToLogs")]
    public class LogModel : ILogModel
    {
        /// <summary>
        /// Set by SQLite on insert and left out of JSON.
        /// </summary>
        [JsonIgnore][PrimaryKey][AutoIncrement]
        public int LogId { get; set; }
        public DateTime EventDate { get; set; }
        public string LogTypeStr { get; set; }
        public string Message { get; set; }
        public string StackTrace { get; set; }
        public int? AccountId { get; set; }
    }
}
