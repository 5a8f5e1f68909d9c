/*
 * Log entry shape for SQLite, where LogId is an auto-incremented primary key marked JsonIgnore.
 */
using Newtonsoft.Json;
using System;
using SQLite;

namespace CalraTo.LogManagement.Models
{
    public interface ILogModel
    {

        [JsonIgnore][PrimaryKey][AutoIncrement]
        int LogId { get; set; }
        DateTime EventDate { get; set; }
        string LogTypeStr { get; set; }
        string Message { get; set; }
        string StackTrace { get; set; }
    }
}
