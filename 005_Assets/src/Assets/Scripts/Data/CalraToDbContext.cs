/*
 * Keeps the app's local SQLite store. On first use it copies a template database file from
 * streaming assets into the offline folder and opens one connection on it; InitializeDatabase also
 * creates or extends a table for every type that carries CalraToDbTableAttribute. Data operations
 * build their command and then run it on a thread-pool task inside m_ThreadLock, so calls from any
 * thread take turns on that one connection. A meeting is spread over several tables (the meeting
 * row plus export, shared-content, presentation-meeting and statistics rows linked by the
 * meeting's LocalDbId), and each read puts it back together through
 * PopulateDbMeetingWithDataFromTables. Logs, meeting backups, file filters, remote files, settings
 * and users each get their own set of queries. After Dispose or DestroyDatabaseAsync, the
 * Connection property returns null from then on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using DependencyInjectionFramework;
using Newtonsoft.Json;
using CalraTo.Data.Attributes;
using CalraTo.Data.Models.Data;
using CalraTo.FileManagement;
using CalraTo.FileManagement.CalraToFiles.Models;
using CalraTo.LogManagement.Models;
using CalraTo.MeetingsManagement.Models;
using CalraTo.SettingsManagement.Models;
using CalraTo.ShareFilesManagement.Models;
using CalraTo.UserManagement.Models;
using CalraTo.Utils;
using SQLite;
using UnityEngine;
using Exception = System.Exception;
using File = System.IO.File;
using Path = System.IO.Path;

namespace CalraTo.Data
{
    /// <summary>
    /// One instance owns the single SQLiteConnection. Its public methods return tasks whose
    /// database work runs on the thread pool, serialized by m_ThreadLock.
    /// </summary>
    public class CalraToDbContext : ICalraToDbContext, IDisposable
    {
        /// <summary>
        /// The same file name is used for the template in streaming assets and for the working copy
        /// in the offline folder.
        /// </summary>
        private const string DATABASE_FILE_NAME = "CalraToDb.db";

        /// <summary>
        /// Opened lazily by the Connection getter, or directly by InitializeDatabase. It is closed
        /// and set to null by Dispose and DestroyDatabaseAsync.
        /// </summary>
        private SQLiteConnection m_Connection;

        /// <summary>
        /// Once set, it is never cleared in this class, so the connection is never reopened
        /// afterwards.
        /// </summary>
        private bool m_IsExiting { get; set; }

        /// <summary>
        /// While m_IsExiting is false, the first read opens the connection. Most methods
        /// dereference the result without a null check, so they must not run after Dispose or
        /// DestroyDatabaseAsync. The log insert is the one place that checks for null first.
        /// </summary>
        public SQLiteConnection Connection
        {
            get
            {
                if (m_IsExiting)
                {
                    return null;
                }
                
                if (m_Connection == null && !m_IsExiting)
                {
                    InitializeConnection();
                }

                return m_Connection;
            }
        }
        
        /// <summary>
        /// Held around every statement that the thread-pool tasks run. Dispose also takes it, so
        /// closing the connection waits for any statement that is still running.
        /// </summary>
        private object m_ThreadLock = new object();

        /// <summary>
        /// Filled by RegisterTables. CreateDatabase walks this list.
        /// </summary>
        private List<Type> m_RegistratedTables { get; set; }

        public CalraToDbContext()
        {
            m_RegistratedTables = new List<Type>();
        }

        /// <summary>
        /// Opening the connection just means preparing the database file and connecting to it.
        /// </summary>
        private void InitializeConnection()
        {
            // Copy database from streaming assets to "data/file"
            CreateEmptyDb();
        }
        
        /// <summary>
        /// Makes sure the working database file exists, then replaces m_Connection with a new
        /// connection to it.
        /// </summary>
        private void CreateEmptyDb()
        {
            // The working copy lives in the folder given by the IPathManager service, which must
            // already be registered with DependencyInjectionService.
            string dbPath = Path.Combine(DependencyInjectionService.GetService<IPathManager>().OfflineFolderPath, DATABASE_FILE_NAME);

            // An existing file is kept as it is, so stored data survives restarts. The template is
            // copied only when the file is absent.
            if (!File.Exists(dbPath))
            {
                // Copy db
                File.Copy(Path.Combine(Application.streamingAssetsPath, DATABASE_FILE_NAME), dbPath, overwrite: true);
            }
                
            // FullMutex opens SQLite in serialized mode. With storeDateTimeAsTicks false, DateTime
            // values are stored as text in the given format. That format sorts in time order and
            // matches the output of SQLite's datetime(), which the string-based date comparisons
            // in the queries below depend on.
            m_Connection = new SQLiteConnection(new SQLiteConnectionString(dbPath,SQLiteOpenFlags.Create|SQLiteOpenFlags.ReadWrite|SQLiteOpenFlags.FullMutex, storeDateTimeAsTicks: false, dateTimeStringFormat: "yyyy-MM-dd HH:mm:ss"));
        }
        
        /// <summary>
        /// The order matters: types are collected first, then a fresh connection is opened, and
        /// then each collected type gets its table.
        /// </summary>
        public void InitializeDatabase()
        {
            RegisterTables();
            CreateEmptyDb();
            CreateDatabase();
        }

        /// <summary>
        /// Connection lazily reopens when needed, so calling this before anything else opens a
        /// connection only to close it.
        /// </summary>
        public void DeinitializeDatabase()
        {
            Connection?.Close();
        }

        /// <summary>
        /// Busy-waits on the calling thread pool thread, with no sleep, until the connection
        /// reports no open transaction. It runs before m_ThreadLock is taken.
        /// </summary>
        private void WaitForEndTransaction()
        {
            if (Connection.IsInTransaction)
            {
                while (Connection.IsInTransaction)
                { }
            }
        }
        
        /// <summary>
        /// For each registered type, the table name is taken from the attribute's Name, or from the
        /// type name when Name is empty. The table is created when it has no columns.
        /// </summary>
        private void CreateDatabase()
        {
            foreach (Type item in m_RegistratedTables)
            {
                var typeName = item.Name;
                // The attribute is looked up with inherit true, so a derived class of a marked
                // class also counts.
                if (item.GetCustomAttributes(typeof(CalraToDbTableAttribute), true).Length > 0)
                {
                    CalraToDbTableAttribute metadata = item.GetCustomAttribute<CalraToDbTableAttribute>();
                    typeName = !string.IsNullOrEmpty(metadata.Name) ? metadata.Name : item.Name;
                }
                
                if (Connection.GetTableInfo(typeName).Count == 0)
                {
                    Connection.CreateTable(item);
                }
                else
                {
                    // When the column count differs from the mapping, CreateTable runs again. In
                    // sqlite-net that call adds the mapped columns the table lacks to the existing
                    // table.
                    if (!CheckCorrectMapping(item))
                    {
                        Connection.CreateTable(item);
                    }
                }
            }
        }

        /// <summary>
        /// Only counts are compared, not names. A table with 5 columns against a mapping with 6
        /// fails the check, while a table whose column count matches but whose names differ passes.
        /// </summary>
        private bool CheckCorrectMapping(Type tableType)
        {
            TableMapping mapping = Connection.GetMapping(tableType);
            var dbColumns = new List<string>();
            
            foreach (var column in Connection.GetTableInfo(mapping.TableName))
            {
                dbColumns.Add(column.Name);
            }
            
            return dbColumns.Count == mapping.Columns.Length;
        }

        /// <summary>
        /// Appends each found type. Calling this twice lists every type twice.
        /// </summary>
        private void RegisterTables()
        {
            foreach (var item in GetAllCalraToDbTables())
            {
                m_RegistratedTables.Add(item);
            }
        }
        
        /// <summary>
        /// Types are yielded lazily. The scan covers only the assembly that holds this class.
        /// </summary>
        private IEnumerable<Type> GetAllCalraToDbTables()
        {
            var assemblyTypes = Assembly.GetExecutingAssembly().GetTypes();

            // Find all classes witch CalraToDbTable Attribute
            foreach (var item in assemblyTypes.Where(x=>x.GetCustomAttributes(typeof(CalraToDbTableAttribute), true).Length > 0))
            {
                yield return item;
            }
        }

        /// <summary>
        /// Runs under m_ThreadLock, so the close happens between statements and never during one.
        /// From then on the Connection getter returns null.
        /// </summary>
        public void Dispose()
        {
            lock (m_ThreadLock)
            {
            m_IsExiting = true;
            m_Connection?.Close();
            m_Connection = null;
            }
        }

        #region Basic db operations (threadsafe)
        
        /// <summary>
        /// sqlite-net updates the row whose primary key equals the object's key. The returned count
        /// is 0 when no such row exists.
        /// </summary>
        public async Task<int> UpdateAsync(object obj)
        {
            return await Task.Run(()=>
            {
                lock (m_ThreadLock)
                {
                    return Connection.Update(obj);
                }
            });
        }

        /// <summary>
        /// RunInTransaction commits when the insert succeeds and rolls back if it throws. res is
        /// captured by the lambda and returned as the number of rows added.
        /// </summary>
        public async Task<int> InsertAsync(object obj)
        {
            return await Task.Run(()=>
            {
                lock (m_ThreadLock)
                {
                    var res = 0;
                    Connection.RunInTransaction(() => res = Connection.Insert(obj));
                    return res;
                }
            });
        }

        /// <summary>
        /// Under the lock this only builds a TableQuery. The Where and FirstOrDefault calls that
        /// callers make on it bind to TableQuery's own expression-based methods, so their filters
        /// become SQL.
        /// </summary>
        public async Task<TableQuery<T>> GetTableAsync<T>() where T : new()
        {
            return await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    return Connection.Table<T>();
                }
            });
        }

        // The rows that match, read under the lock (a TableQuery runs as it is read, after GetTableAsync has let the lock go).
        public async Task<List<T>> GetTableAsync<T>(Expression<Func<T, bool>> predicate) where T : new()
        {
            return await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    return Connection.Table<T>().Where(predicate).ToList();
                }
            });
        }

        #endregion

        #region Destroy/reset database

        /// <summary>
        /// m_IsExiting is set first, so any later read of Connection returns null instead of
        /// reopening the file that is about to be deleted.
        /// </summary>
        public async Task DestroyDatabaseAsync()
        {
            m_IsExiting = true;
            if (m_Connection != null)
            {
                m_Connection.Close();
                m_Connection = null;
            }
            
            // Forces a collection and waits for finalizers, so that unreachable objects still
            // holding the file are finalized before the delete is attempted.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            
            string dbPath = Path.Combine(DependencyInjectionService.GetService<IPathManager>().OfflineFolderPath, DATABASE_FILE_NAME);
            // Removes only the working copy. The template in streaming assets is left alone, so
            // the next run after a restart copies a fresh database.
            await DependencyInjectionService.GetService<IFileManager>().DeleteFileAsync(dbPath);
        }

        #endregion

        #region Logs operation

        /// <summary>
        /// Returns null without writing when the context is already exiting. Otherwise the same
        /// object is returned after the insert, which fills in its key if that key is
        /// auto-increment.
        /// </summary>
        public async Task<LogModel> InserLogEntryAsync(LogModel logEntry)
        {
            if (Connection == null)
            {
                return null;
            }
                
            return await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    // The null-conditional calls are inside the lock that Dispose also takes, so
                    // the connection cannot be closed partway through these three calls.
                    Connection?.BeginTransaction();
                    Connection?.Insert(logEntry);
                    Connection?.Commit();
                }

                return logEntry;
            });
        }

        /// <summary>
        /// The command is built on the calling thread, before the lock is taken. Only its execution
        /// is serialized.
        /// </summary>
        public async Task<List<LogModel>> GetAllLogsAsync()
        {
            string query = "select * from CalraToLogs";
            var selectCmd = Connection.CreateCommand(query);
            
            return await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    return selectCmd.ExecuteQuery<LogModel>();
                }
            });
        }

        /// <summary>
        /// Removes log rows older than the given number of days.
        /// </summary>
        public async Task DeletOldLogsAsync(int daysOld)
        {
            // With daysOld 30 the bound becomes datetime('now','-30 day'), which SQLite computes
            // in UTC. The comparison is textual, so it works because EventDate is stored in the
            // same yyyy-MM-dd HH:mm:ss shape.
            string query = $"delete from CalraToLogs where EventDate < datetime('now','-{daysOld} day')";
            var deleteCmd = Connection.CreateCommand(query);
            
            int deletedLogs = await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    return deleteCmd.ExecuteNonQuery();
                }
            });
            Debug.Log($"DB - Deleted {deletedLogs} logs");
        }
        
        #endregion

        #region Meeting managment
        
        /// <summary>
        /// Inserts a meeting together with its export and shared-content rows in one transaction,
        /// then reconciles its presentation meetings outside that transaction.
        /// </summary>
        public async Task InsertMeetingAsync(Meeting meeting)
        {
            await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    // Every insert below happens under one lock and one transaction, so other
                    // callers never see a meeting without its child rows.
                    Connection.BeginTransaction();
                    Connection.Insert(meeting);
                    if (meeting.SalesforceExport != null)
                    {
                        // meeting.LocalDbId is read after the meeting's Insert, so the child rows
                        // rely on Insert having filled in the meeting's key.
                        meeting.SalesforceExport.MeetingLocalDbId = meeting.LocalDbId;
                        meeting.SalesforceExport.MeetingId = meeting.Id;
                        Connection.Insert(meeting.SalesforceExport);
                    }

                    if (meeting.CrmExport != null)
                    {
                        // CrmExport is flattened into a CrmExportTable row. WhatId and WhoId come
                        // from its Data dictionary only when the key is present and its value is
                        // non-null, and are stored as strings.
                        var export = new CrmExportTable()
                        {
                            Completed = meeting.CrmExport.Completed,
                            EventId = meeting.CrmExport.Id,
                            MeetingId = meeting.Id,
                            MeetingLocalDbId = meeting.LocalDbId,
                            Provider = meeting.CrmExport.Provider
                        };
                        if(meeting.CrmExport.Data != null)
                        {
                            if(meeting.CrmExport.Data.ContainsKey("WhatId") && meeting.CrmExport.Data["WhatId"] != null)
                            {
                                export.WhatId = meeting.CrmExport.Data["WhatId"].ToString();
                            }

                            if (meeting.CrmExport.Data.ContainsKey("WhoId") && meeting.CrmExport.Data["WhoId"] != null)
                            {
                                export.WhoId = meeting.CrmExport.Data["WhoId"].ToString();
                            }
                        }
                        Connection.Insert(export);
                    }

                    if (meeting.SharedContent != null)
                    {
                        meeting.SharedContent.MeetingLocalDbId = meeting.LocalDbId;
                        Connection.Insert(meeting.SharedContent);
                    }

                    Connection.Commit();
                }
            });

            // Runs after the commit and takes the lock on its own. It also reads
            // meeting.PresentationMeetings with a foreach, so that list must not be null.
            await this.UpdatePresentationMeetingsAsync(meeting);
        }

        /// <summary>
        /// Updates the meeting row by its key, then its presentation meetings (only when the list
        /// is non-empty), then its CRM export row. Each step is a separate locked call, not one
        /// transaction.
        /// </summary>
        public async Task UpdateMeetingAsync(Meeting meeting)
        {
            await this.UpdateAsync(meeting);
            
            // An empty or null list leaves the stored presentation meetings unchanged.
            if (meeting.PresentationMeetings != null && meeting.PresentationMeetings.Count > 0)
            {
                await this.UpdatePresentationMeetingsAsync(meeting);
            }
     
            // The CRM export is rebuilt exactly as in InsertMeetingAsync. The new object's
            // LocalDbId is not set here, so UpdateCrmExportAsync finds the stored row by EventId.
            if (meeting.CrmExport != null)
            {
                var export = new CrmExportTable()
                {
                    Completed = meeting.CrmExport.Completed,
                    EventId = meeting.CrmExport.Id,
                    MeetingId = meeting.Id,
                    MeetingLocalDbId = meeting.LocalDbId,
                    Provider = meeting.CrmExport.Provider
                };
                if(meeting.CrmExport.Data != null)
                {
                    if(meeting.CrmExport.Data.ContainsKey("WhatId") && meeting.CrmExport.Data["WhatId"] != null)
                    {
                        export.WhatId = meeting.CrmExport.Data["WhatId"].ToString();
                    }

                    if (meeting.CrmExport.Data.ContainsKey("WhoId") && meeting.CrmExport.Data["WhoId"] != null)
                    {
                        export.WhoId = meeting.CrmExport.Data["WhoId"].ToString();
                    }
                }
                // If no stored row has this EventId, nothing is written, because
                // UpdateCrmExportAsync never inserts.
                await this.UpdateCrmExportAsync(export);
            }
        }
        
        /// <summary>
        /// Returns the owner's meetings that start on or after the start day and end on or before
        /// the stop day, each filled in with its child rows.
        /// </summary>
        public async Task<List<Meeting>> GetMeetingsAsync(int idOwner, DateTime start, DateTime stop)
        {
            // The comparisons are on text. 'yyyy-MM-dd' is a prefix of every time on the start
            // day, so that whole day is included. In the upper bound the '%' is an ordinary
            // character; it sorts after the space that follows the date in stored values, so every
            // time on the stop day also compares lower.
            string query = $"select * from Meetings where idOwner={idOwner} and StartLocal >= '{start.ToString("yyyy-MM-dd")}' and EndLocal <= '{stop.ToString("yyyy-MM-dd")}%'";
            var selectCmd = Connection.CreateCommand(query);
            var meetings = new List<Meeting>();

            var dbMeetings = await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    return selectCmd.ExecuteQuery<Meeting>();
                }
            });
            
            // Each meeting gets four more queries, run one after another.
            foreach (Meeting dbMeeting in dbMeetings)
            {
                meetings.Add(await PopulateDbMeetingWithDataFromTables(dbMeeting));
            }
            return meetings;
        }

        /// <summary>
        /// Pages through the owner's meetings from newest StartLocal down. With top 10 and skip 20
        /// it returns the 21st to 30th newest.
        /// </summary>
        public async Task<List<Meeting>> GetMeetingsAsync(int idOwner, int top, int skip)
        {
            // idOwner, top and skip are integers placed straight into the SQL text.
            string query = $"select * from Meetings where idOwner={idOwner} order by StartLocal desc limit {top} offset {skip}";
            var selectCmd = Connection.CreateCommand(query);
            var meetings = new List<Meeting>();

            var dbMeetings = await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    return selectCmd.ExecuteQuery<Meeting>();
                }
            });

            foreach (var dbMeeting in dbMeetings)
            {
                meetings.Add(await PopulateDbMeetingWithDataFromTables(dbMeeting));
            }
            return meetings;
        }
        
        /// <summary>
        /// Planned meetings are those whose CRM export row has Completed 0 and whose StartLocal is
        /// later than DateTime.Today.ToDbFormat(), in ascending order.
        /// </summary>
        public async Task<List<Meeting>> GetPlannedMeetingsAsync(int idOwner, int top, int skip)
        {
            // The filter crm.Completed=0 is in the WHERE clause, so a meeting with no
            // CrmExportTable row (whose joined Completed is NULL) is left out even though the join
            // is a LEFT JOIN. Only the listed columns are read, and the other Meeting properties
            // keep their defaults until they are populated.
            string query = $"select m.LocalDbId, m.Synced, m.etag, m.Id, m.Title, m.Description, m.NextSteps, m.Results,m.StartLocal,m.EndLocal, m.IdOwner,m.Start,m.End,m.CrmEventId,m.SalesForceEventId from Meetings as m LEFT JOIN CrmExportTable as crm ON m.LocalDbId = crm.MeetingLocalDbId where idOwner={idOwner} and crm.Completed=0 and m.StartLocal > '{DateTime.Today.ToDbFormat()}' order by StartLocal asc limit {top} offset {skip}";
            var selectCmd = Connection.CreateCommand(query);
            var meetings = new List<Meeting>();

            var dbMeetings = await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    return selectCmd.ExecuteQuery<Meeting>();
                }
            });

            foreach (var dbMeeting in dbMeetings)
            {
                meetings.Add(await PopulateDbMeetingWithDataFromTables(dbMeeting));
            }
            return meetings;
        }

        /// <summary>
        /// History meetings are those whose CRM export row has Completed 1, newest first, with no
        /// date bound.
        /// </summary>
        public async Task<List<Meeting>> GetHistoryMeetingsAsync(int idOwner, int top, int skip)
        {
            string query = $"select m.LocalDbId, m.Synced, m.etag, m.Id, m.Title, m.Description, m.NextSteps, m.Results,m.StartLocal,m.EndLocal, m.IdOwner,m.Start,m.End,m.CrmEventId,m.SalesForceEventId from Meetings as m LEFT JOIN CrmExportTable as crm ON m.LocalDbId = crm.MeetingLocalDbId where idOwner={idOwner} and crm.Completed=1 order by StartLocal desc limit {top} offset {skip}";
            var selectCmd = Connection.CreateCommand(query);
            var meetings = new List<Meeting>();

            var dbMeetings = await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    return selectCmd.ExecuteQuery<Meeting>();
                }
            });

            foreach (var dbMeeting in dbMeetings)
            {
                meetings.Add(await PopulateDbMeetingWithDataFromTables(dbMeeting));
            }
            return meetings;
        }
        
        /// <summary>
        /// Deletes the stored planned meetings (CRM export Completed 0) of the owner whose Id is
        /// not in newPlannedMeetings. A null list deletes all of them.
        /// </summary>
        public async Task ChceckPlannedMeetingsAndDeleteOld(int idOwner, List<Meeting> newPlannedMeetings)
        {
            // Unlike GetPlannedMeetingsAsync this query has no date bound, so planned meetings
            // that have already started are also checked.
            string query = $"select m.LocalDbId, m.Synced, m.etag, m.Id, m.Title, m.Description, m.NextSteps, m.Results,m.StartLocal,m.EndLocal, m.IdOwner,m.Start,m.End,m.CrmEventId,m.SalesForceEventId from Meetings as m LEFT JOIN CrmExportTable as crm ON m.LocalDbId = crm.MeetingLocalDbId where idOwner={idOwner} and crm.Completed=0";
            var selectCmd = Connection.CreateCommand(query);
            var deleteIds = new List<int>();
            
            var dbMeetings = await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    return selectCmd.ExecuteQuery<Meeting>();
                }
            });
            
            foreach (var dbMeeting in dbMeetings)
            {
                // Matching uses the server Id, not LocalDbId.
                if (newPlannedMeetings != null)
                {
                    if (newPlannedMeetings.Where(x => x.Id == dbMeeting.Id).FirstOrDefault() == null)
                    {
                        deleteIds.Add(dbMeeting.Id);
                    }
                }
                else
                {
                    deleteIds.Add(dbMeeting.Id);
                }
            }

            if (deleteIds.Count > 0)
            {
                // Builds a comma list: for Ids 5 and 9 the loop gives "5,9," and removing the last
                // character gives "5,9". The Count check above guarantees there is at least one Id
                // to remove a comma from.
                string idsString = "";
                foreach (int id in deleteIds)
                {
                    idsString += (id.ToString() + ",");
                }

                idsString = idsString.Remove(idsString.Length - 1);

                // Deletes every Meetings row with one of these Ids, of any owner.
                query = $"delete from Meetings where Id in ({idsString})";
                var deleteCmd = Connection.CreateCommand(query);

                int deleted = await Task.Run(() =>
                {
                    lock (m_ThreadLock)
                    {
                        return deleteCmd.ExecuteNonQuery();
                    }
                });
                
                Debug.Log("Deleted non acutal planned meetings: " + deleted);
            
                // The CRM export rows are removed in a second, separate locked step, matched on
                // MeetingId.
                query = $"delete from CrmExportTable where MeetingId in ({idsString})";
                deleteCmd = Connection.CreateCommand(query);

                deleted = await Task.Run(() =>
                {
                    lock (m_ThreadLock)
                    {
                        return deleteCmd.ExecuteNonQuery();
                    }
                });
                
                Debug.Log("Deleted crm export info for non acutal planned meetings: " + deleted);
            }
        }

        /// <summary>
        /// Returns the owner's meetings with Synced 0, each filled in with its child rows.
        /// </summary>
        public async Task<List<Meeting>> GetUnsyncedMeetingsAsync(int ownerId)
        {
            var meetings = new List<Meeting>();
            string query = $"select * from Meetings where Synced=0 and IdOwner={ownerId}";
            var selectCmd = Connection.CreateCommand(query);

            var dbMeetings = await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    return selectCmd.ExecuteQuery<Meeting>();
                }
            });
            
            foreach (Meeting dbMeeting in dbMeetings)
            {
                meetings.Add(await PopulateDbMeetingWithDataFromTables(dbMeeting));
            }
            return meetings;
        }
        
        /// <summary>
        /// Finds the owner's meeting whose stored StartLocal text equals
        /// startLocalTime.ToDbFormat() exactly.
        /// </summary>
        public async Task<Meeting> GetMeetingAsync(int idOwner, DateTime startLocalTime)
        {
            string query = $"select * from Meetings where idOwner={idOwner} and StartLocal='{startLocalTime.ToDbFormat()}'";
            var selectCmd = Connection.CreateCommand(query);

            var dbMeetings = await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    return selectCmd.ExecuteQuery<Meeting>();
                }
            });
          
            // Returns after the first row, so only one meeting is populated even if several match.
            // No match gives null.
            foreach (Meeting dbMeeting in dbMeetings)
            {
                return await PopulateDbMeetingWithDataFromTables(dbMeeting);
            }
            return null;
        }

        /// <summary>
        /// Fills in the meeting's child collections from their tables by its LocalDbId, and returns
        /// the same object.
        /// </summary>
        private async Task<Meeting> PopulateDbMeetingWithDataFromTables(Meeting dbMeeting)
        {
            // The list is replaced rather than appended to, so values already on the object are
            // discarded.
            dbMeeting.PresentationMeetings = new List<PresentationMeeting>();
            var presentationMeetings = await GetTableAsync<PresentationMeeting>();
            // GetTableAsync only builds the query under the lock. The rows are read here, as the
            // loop enumerates.
            foreach (var pm in presentationMeetings.Where(x => x.MeetingLocalDbId == dbMeeting.LocalDbId))
            {
                dbMeeting.PresentationMeetings.Add(pm);
            }

            var salesforceExport = await GetTableAsync<SalesforceExport>();
            dbMeeting.SalesforceExport = salesforceExport.Where(x => x.MeetingLocalDbId == dbMeeting.LocalDbId).FirstOrDefault();

            var crmExport = await GetTableAsync<CrmExportTable>();
            // Only the first matching CrmExportTable row is used, converted through ToCrmExport.
            dbMeeting.CrmExport = crmExport.Where(x => x.MeetingLocalDbId == dbMeeting.LocalDbId).FirstOrDefault().ToCrmExport();

            var sharedContent = await GetTableAsync<SharedContent>();
            dbMeeting.SharedContent = sharedContent.Where(x => x.MeetingLocalDbId == dbMeeting.LocalDbId).FirstOrDefault();

            return dbMeeting;
        }

        /// <summary>
        /// Same as GetMeetingAsync, but matched on CrmEventId. That value is bound as a ?
        /// parameter, while idOwner is placed in the text.
        /// </summary>
        public async Task<Meeting> GetCrmMeetingAsync(int idOwner, string crmEventId)
        {
            string query = $"select * from Meetings where idOwner = {idOwner} and CrmEventId = ?";
            var selectCmd = Connection.CreateCommand(query, crmEventId);
            List<Meeting> dbMeetings = null;
            
            // dbMeetings is assigned inside the closure and read after the await, so the foreach
            // sees the query result.
            await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    dbMeetings = selectCmd.ExecuteQuery<Meeting>();
                }
            });
          
            foreach (var dbMeeting in dbMeetings)
            {
                return await PopulateDbMeetingWithDataFromTables(dbMeeting);
            }
            return null;
        }

        /// <summary>
        /// Returns the first CrmExportTable row whose EventId equals the given value, or null.
        /// </summary>
        public async Task<CrmExportTable> GetCrmExportTableAsync(string eventId)
        {
            return await Task.Run(async () =>
            {
                var crmExports = await GetTableAsync<CrmExportTable>();
                return crmExports.Where(x => x.EventId == eventId).FirstOrDefault();
            });
        }

        /// <summary>
        /// Updates a stored CRM export row. A positive LocalDbId is trusted as the key; otherwise
        /// the key is looked up by EventId.
        /// </summary>
        public async Task UpdateCrmExportAsync(CrmExportTable export)
        {
            if (export.LocalDbId > 0)
            {
                await this.UpdateAsync(export);
            }
            else
            {
                var dbExport = await this.GetCrmExportTableAsync(export.EventId);
                // When no stored row has this EventId, nothing is inserted or updated.
                if(dbExport != null)
                {
                    export.LocalDbId = dbExport.LocalDbId;
                    await this.UpdateAsync(export);
                }
            }
        }

        #endregion

        #region Meeting backup operations

        /// <summary>
        /// Stores a backup and then removes an earlier backup with the same Start.
        /// </summary>
        public async Task InsertMeetingBackupAsync(MeetingBackup meetingBackup)
        {
            // Read before the insert, so the earlier row's LocalDbId is known. Deleting by that id
            // later keeps the new row, which has the same Start.
            MeetingBackup backedUpMeeting = await this.GetMeetingBackupByStartTimeAsync(meetingBackup.Start);
            
            // insertSuccess is the number of rows added. Only a positive count leads to removing
            // the old backup, so a failed insert keeps the old one.
            int insertSuccess = await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    Connection.BeginTransaction();
                    var res = Connection.Insert(meetingBackup);
                    Connection.Commit();
                    return res;
                }
            });

            // delete old if we had backup for the same meeting
            if (backedUpMeeting != null && insertSuccess > 0)
            {
                await this.DeleteMeetingBackup(backedUpMeeting.LocalDbId);
            }
        }

        /// <summary>
        /// Returns the first of all stored backups, or null. Its MeetingJson is refreshed with the
        /// presentation meetings currently stored for that meeting.
        /// </summary>
        public async Task<MeetingBackup> GetMeetinBackup()
        {
            string query = $"select * from MeetingBackup";
            var selectCmd = Connection.CreateCommand(query);

            var backupList = await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    return selectCmd.ExecuteQuery<MeetingBackup>();
                }
            });
            
            if (backupList.Count > 0)
            {
                if (backupList.Count > 1)
                {
                    Debug.LogWarning($"GetMeetingBackupByStartTimeAsync - More than 1 backup for start time found!!");
                }

                // With several backups only the first row read is used, and the warning above is
                // logged.
                var backup = backupList[0];
                // Populate backup with presentation meetings data
                Meeting meeting = JsonConvert.DeserializeObject<Meeting>(backup.MeetingJson);
                // The lookup uses the LocalDbId recorded inside the JSON, not the backup's own
                // key.
                var presentationMeetings = await this.GetPresentationMeetingsAsync(meeting.LocalDbId);
                if (presentationMeetings != null && presentationMeetings.Count > 0)
                {
                    meeting.PresentationMeetings = presentationMeetings;
                    // The new JSON is set only on the returned object. The stored backup row is
                    // not rewritten.
                    backup.MeetingJson = JsonConvert.SerializeObject(meeting);
                }
                return backup;
            }

            return null;
        }
        
        /// <summary>
        /// startTime is compared as a number with the Start column. With several matches the first
        /// row read is returned.
        /// </summary>
        public async Task<MeetingBackup> GetMeetingBackupByStartTimeAsync(long startTime)
        {
            string query = $"select * from MeetingBackup where Start={startTime}";
            var selectCmd = Connection.CreateCommand(query);

            var backupList = await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    return selectCmd.ExecuteQuery<MeetingBackup>();
                }
            });
            
            if (backupList.Count > 0)
            {
                if (backupList.Count > 1)
                {
                    Debug.LogWarning($"GetMeetingBackupByStartTimeAsync - More than 1 backup for start time found!!");
                }
                    
                return backupList[0];
            }

            return null;
        }

        /// <summary>
        /// Deletes by LocalDbId. C# overload resolution picks this version for an int argument,
        /// including an int literal, so deleting by start time needs a long value.
        /// </summary>
        public async Task<int> DeleteMeetingBackup(int id)
        {
            string query = $"delete from MeetingBackup where LocalDbId={id}";
            var deleteCmd = Connection.CreateCommand(query);
            
            return await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    return deleteCmd.ExecuteNonQuery();
                }
            });
        }
        
        /// <summary>
        /// Deletes every backup whose Start equals startTime.
        /// </summary>
        public async Task<int> DeleteMeetingBackup(long startTime)
        {
            string query = $"delete from MeetingBackup where Start={startTime}";
            var deleteCmd = Connection.CreateCommand(query);
            
            return await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    return deleteCmd.ExecuteNonQuery();
                }
            });
        }
        
        #endregion
        
        #region PresentationMeeting

        /// <summary>
        /// Returns presentation meetings for the meeting with meetingLocalDbID
        /// If meetinLocalDbID=0 than get meetings which are not assigned to any meeting
        /// </summary>
        /// <param name="meetinLocalDbID"></param>
        /// <returns></returns>
        private async Task<List<PresentationMeeting>> GetPresentationMeetingsAsync(int meetinLocalDbID)
        {
            // The Where becomes SQL on PresentationMeetings. Passing 0 selects rows whose
            // MeetingLocalDbId is 0.
            return await Task.Run(async () =>
            {
                var presentationMeetings = await GetTableAsync<PresentationMeeting>();
                return presentationMeetings.Where(x => x.MeetingLocalDbId == meetinLocalDbID).ToList();
            });
        }

        /// <summary>
        /// Inserts one presentation meeting linked to parentMeeting, then inserts each of its
        /// statistics in its own transaction.
        /// </summary>
        public async Task InsertPresentationMeetingAsync(PresentationMeeting pm, Meeting parentMeeting)
        {
            await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    Connection.BeginTransaction();
                    // A null parentMeeting stores 0, the value GetPresentationMeetingsAsync(0)
                    // treats as unassigned.
                    pm.MeetingLocalDbId = parentMeeting?.LocalDbId ?? 0;
                    // A missing FileName falls back to the content metadata's file name when that
                    // metadata exists.
                    if (string.IsNullOrEmpty(pm.FileName) && pm.ContentMetadata != null)
                    {
                        pm.FileName = pm.ContentMetadata.Filename;
                    }
                    Connection.Insert(pm);
                    Connection.Commit();
                }
            });
            // Runs after the commit and uses pm.LocalDbId, so the statistics rely on Insert having
            // filled in the key. PresentationStatistics must not be null.
            foreach (var item in pm.PresentationStatistics)
            {
                await this.InsertPresentationMeetingStatisticsAsync(new PresentationMeetingsStatisticsDataModel(item, pm.LocalDbId));
            }
        }

        /// <summary>
        /// Inserts all of the meeting's presentation meetings in one transaction, then their
        /// statistics one insert at a time.
        /// </summary>
        public async Task InsertPresentationMeetingsAsync(Meeting meeting)
        {
            await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    Connection.BeginTransaction();
                    // Each row is linked to meeting.LocalDbId, so the meeting must already be
                    // stored with its key set.
                    foreach (var pm in meeting.PresentationMeetings)
                    {
                        pm.MeetingLocalDbId = meeting.LocalDbId;
                        if (string.IsNullOrEmpty(pm.FileName) && pm.ContentMetadata != null)
                        {
                            pm.FileName = pm.ContentMetadata.Filename;
                        }
                        Connection.Insert(pm);
                    }
                    Connection.Commit();
                }
            });
            foreach (var pm in meeting.PresentationMeetings)
            {
                foreach (var item in pm.PresentationStatistics)
                {
                    await this.InsertPresentationMeetingStatisticsAsync(new PresentationMeetingsStatisticsDataModel(item, pm.LocalDbId));
                }
            }
        }

        /// <summary>
        /// A plain key-based update of the presentation meeting row. Its statistics are not
        /// touched.
        /// </summary>
        public async Task UpdatePresentationMeetingAsync(PresentationMeeting presentationMeeting)
        {
            await this.UpdateAsync(presentationMeeting);
        }

        public async Task UpdatePresentationMeetingsAsync(Meeting meeting)
        {
            // Get all presentation meeting in db which already have some meeting assigned
            List<PresentationMeeting> presentationMeetingsInDb = await this.GetPresentationMeetingsAsync(meeting.LocalDbId);
            
            // Get pm which are not assigned to meeting that is to local meetings - helpfull if we assing same file to different meetings with same model, than the ids are different
            List<PresentationMeeting> notAssignedPresentationMeetings = await this.GetPresentationMeetingsAsync(0);

            // Each incoming item takes one of three paths: adopt a matching unassigned row; insert
            // it when its Id is not stored for this meeting, after removing a row with the same
            // Start and IDDevice; or update it by key.
            foreach (var pm in meeting.PresentationMeetings)
            {
                // The unassigned list is read once before the loop, so two incoming items with the
                // same Start and IDDevice both take the same row's key.
                var notAssigned = notAssignedPresentationMeetings.FirstOrDefault(x => x.Start == pm.Start && x.IDDevice == pm.IDDevice);
                if (notAssigned != null)
                {
                    // The incoming item takes the unassigned row's key and its stored FileName,
                    // and is linked to this meeting, so the update below turns that row into this
                    // meeting's row.
                    pm.LocalDbId = notAssigned.LocalDbId;
                    pm.MeetingLocalDbId = meeting.LocalDbId;
                    pm.FileName = notAssigned.FileName;
                    
                    await this.UpdateAsync(pm);
                    Debug.Log($"PM {pm.LocalDbId} {pm.FileName} updated");

                    // Update satistics, we get new data from server, but we have to preserve local statistics
                    await this.InsertOrUpdateStatisticsAsync(pm);
                }
                else if (presentationMeetingsInDb.FirstOrDefault(x => x.Id == pm.Id) == null)
                {
                    // We want to update the connected meeting, or insert new one if not exists
                    var dbPresentationMeetingToDelete = presentationMeetingsInDb.FirstOrDefault(x => x.Start == pm.Start && x.IDDevice == pm.IDDevice);
                    // A stored row of this meeting with the same Start and IDDevice but a
                    // different Id is deleted, so the insert below replaces it rather than adding
                    // a second copy.
                    if (dbPresentationMeetingToDelete != null)
                    {
                        Debug.Log($"Budu mazat presentation meeting s id: {dbPresentationMeetingToDelete.Id}, patrici k meetingu: {dbPresentationMeetingToDelete.MeetingLocalDbId}");

                        // delete pm
                        string query = $"delete from PresentationMeetings where LocalDbId={dbPresentationMeetingToDelete.LocalDbId}";
                        var deleteCmd = Connection.CreateCommand(query);

                        await Task.Run(() =>
                        {
                            lock (m_ThreadLock)
                            {
                                deleteCmd.ExecuteNonQuery();
                            }
                        });
                    }

                    // Inserting sets a new LocalDbId on pm, which the statistics merge below then
                    // uses.
                    await this.InsertPresentationMeetingAsync(pm, meeting);

                    // Update satistics, we get new data from server, but we have to preserve local statistics
                    await this.InsertOrUpdateStatisticsAsync(pm);

                }
                else
                {
                    // The Id is already stored for this meeting, so the update relies on
                    // pm.LocalDbId as supplied by the caller.
                    await this.UpdateAsync(pm);

                    // Update satistics, we get new data from server, but we have to preserve local statistics
                    await this.InsertOrUpdateStatisticsAsync(pm);
                }
            }
        }
        
        /// <summary>
        /// Merges incoming statistics into the stored ones by Date. If the database holds dates A
        /// and B and the item holds B and C, then B is updated, C is inserted, and A is kept.
        /// </summary>
        private async Task InsertOrUpdateStatisticsAsync(PresentationMeeting pm)
        {
            // Fetched once before the loop, so two incoming entries with the same new Date are
            // both inserted.
            var statistics = await GetPresentationMeetingStatisticsAsync(pm.LocalDbId);
            
            foreach (var item in pm.PresentationStatistics)
            {
                if (statistics.Any(x => x.Date == item.Date))
                {
                    var pms = statistics.First(x => x.Date == item.Date);
                    // The stored row's key is copied onto the new model, so the update overwrites
                    // that row instead of matching nothing.
                    var pmsModel = new PresentationMeetingsStatisticsDataModel(item, pm.LocalDbId) { LocalDbId = pms.LocalDbId };
                    await this.UpdateAsync(pmsModel);
                }
                else
                {
                    await this.InsertPresentationMeetingStatisticsAsync(new PresentationMeetingsStatisticsDataModel(item, pm.LocalDbId));
                }
            }
        }

        /// <summary>
        /// Finds presentation meetings with Id 0 and deletes each one for which another row with
        /// the same Start and FileName remains in the working list.
        /// </summary>
        private async Task CheckPresentationMeetingsAsync()
        {
            // Get all presentation meetings, helpfull when we add same file to different meetings
            string query = $"select * from PresentationMeetings";
            var selectCmd = Connection.CreateCommand(query);

            var presentationMeetings = await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    return selectCmd.ExecuteQuery<PresentationMeeting>();
                }
            });

            // An Id of 0 marks the rows checked below; all other rows only serve as matches.
            var withoutId = new List<PresentationMeeting>();
            for (int i = 0; i < presentationMeetings.Count; i++)
            {
                if (presentationMeetings[i].Id == 0)
                {
                    withoutId.Add(presentationMeetings[i]);
                }
            }

            Debug.Log("Presentation meetings s nulou je: " + withoutId.Count);

            if (withoutId.Count > 0)
            {
                foreach (var pm in withoutId)
                {
                    // Each row is removed from the working list before the search, so it never
                    // matches itself. If rows a and b both have Id 0 and the same Start and
                    // FileName, a is deleted because b is still listed; b then finds no match and
                    // is kept.
                    presentationMeetings.Remove(pm);

                    // Get pm same as without id
                    var samePm = presentationMeetings.FirstOrDefault(x => x.Start == pm.Start && x.FileName == pm.FileName);
                    if (samePm != null)
                    {
                        Debug.Log($"Budu mazat presentation meeting s id: {pm.Id}, patrici k meetingu: {pm.MeetingLocalDbId}");

                        // delete pm
                        query = $"delete from PresentationMeetings where LocalDbId={pm.LocalDbId}";
                        var deleteCmd = Connection.CreateCommand(query);

                        await Task.Run(() =>
                        {
                            lock (m_ThreadLock)
                            {
                                deleteCmd.ExecuteNonQuery();
                            }
                        });
                    }
                }
            }
        }

        #endregion
        
        #region PresentationMeetingData

        /// <summary>
        /// The filter runs as SQL under the lock, through the predicate overload of GetTableAsync.
        /// </summary>
        public async Task<List<PresentationMeetingDataModel>> GetPresentationMeetingDataAsync(int presentationMeetingLocalId)
        {
            return await GetTableAsync<PresentationMeetingDataModel>(x => x.PresentationMeetingLocalId == presentationMeetingLocalId);
        }

        /// <summary>
        /// Inserts a data row in its own transaction. Its link to the presentation meeting comes
        /// from the model.
        /// </summary>
        public async Task InsertPresentationMeetingDataAsync(PresentationMeetingDataModel dataModel)
        {
            await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    Connection.BeginTransaction();
                    Connection.Insert(dataModel);
                    Connection.Commit();
                }
            });
        }
        
        /// <summary>
        /// Updates the data row with the same key as the model.
        /// </summary>
        public async Task UpdatePresentationMeetingDataAsync(PresentationMeetingDataModel dataModel)
        {
            await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    Connection.BeginTransaction();
                    Connection.Update(dataModel);
                    Connection.Commit();
                }
            });
        }

       #endregion
        
        #region PresentationMeetingStatistics

        /// <summary>
        /// Returns every statistics row linked to the given presentation meeting key.
        /// InsertOrUpdateStatisticsAsync matches these rows by Date.
        /// </summary>
        public async Task<List<PresentationMeetingsStatisticsDataModel>> GetPresentationMeetingStatisticsAsync(int presentationMeetingLocalId)
        {
            return await GetTableAsync<PresentationMeetingsStatisticsDataModel>(x => x.PresentationMeetingLocalId == presentationMeetingLocalId);
        }

        /// <summary>
        /// One statistics row per call, each in its own transaction.
        /// </summary>
        public async Task InsertPresentationMeetingStatisticsAsync(PresentationMeetingsStatisticsDataModel dataModel)
        {
            await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    Connection.BeginTransaction();
                    Connection.Insert(dataModel);
                    Connection.Commit();
                }
            });
        }
        
        /// <summary>
        /// Updates the statistics row with the same key as the model.
        /// </summary>
        public async Task UpdatePresentationMeetingStatisticsAsync(PresentationMeetingsStatisticsDataModel dataModel)
        {
            await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    Connection.BeginTransaction();
                    Connection.Update(dataModel);
                    Connection.Commit();
                }
            });
        }

        #endregion
        
        #region OnDemand File filter

        /// <summary>
        /// Waits for any open transaction before taking the lock, and then inserts the filter in
        /// its own transaction.
        /// </summary>
        public async Task InsertOnDemandFileFilterAsync(OnDemandFilterModel filter)
        {
            await Task.Run(() =>
            {
                WaitForEndTransaction();
                lock (m_ThreadLock)
                {
                    Connection.BeginTransaction();
                    Connection.Insert(filter);
                    Connection.Commit();
                }
            });
        }

        /// <summary>
        /// Filters are selected by their UserId column.
        /// </summary>
        public async Task<List<OnDemandFilterModel>> GetOnDemandFileFiltersAsync(int idOwner)
        {
            string query = $"select * from OnDemandFilter where UserId={idOwner}";
            var selectCmd = Connection.CreateCommand(query);

            return await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    return selectCmd.ExecuteQuery<OnDemandFilterModel>();
                }
            });
        }

        #endregion

        #region RemoteFiles

        /// <summary>
        /// Stamps the file with the owner id before inserting it, overwriting any UserId it already
        /// carried.
        /// </summary>
        public async Task InsertRemoteFileAsync(RemoteFile file, int idOwner)
        {
            await Task.Run(() =>
            {
                WaitForEndTransaction();
                lock (m_ThreadLock)
                {
                    Connection.BeginTransaction();
                    file.UserId = idOwner;
                    Connection.Insert(file);
                    Connection.Commit();
                }
            });
        }

        /// <summary>
        /// The whole batch is one transaction, so either every file is stored or none are. files
        /// must not be null.
        /// </summary>
        private async Task InsertRemoteFilesAsync(List<RemoteFile> files, int idOwner)
        {
            await Task.Run(() =>
            {
                WaitForEndTransaction();
                lock (m_ThreadLock)
                {
                    Connection.BeginTransaction();
                    for (int i = 0; i < files.Count; i++)
                    {
                        files[i].UserId = idOwner;
                        Connection.Insert(files[i]);
                    }
                    Connection.Commit();
                }
            });
        }
        
        /// <summary>
        /// Replaces the owner's stored remote files with the given list.
        /// </summary>
        public async Task RefreshRemoteFilesAsync(List<RemoteFile> files, int idOwner)
        {
            string query = $"delete from RemoteFiles where UserId={idOwner}";
            var deleteCmd = Connection.CreateCommand(query);
            
            // The delete and the insert are separate locked steps, so a read in between can see
            // the owner with no files.
            await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    return deleteCmd.ExecuteNonQuery();
                }
            });

            await this.InsertRemoteFilesAsync(files, idOwner);
        }

        /// <summary>
        /// Returns the rows stored for this owner by the insert methods above.
        /// </summary>
        public async Task<List<RemoteFile>> GetRemoteFilesAsync(int idOwner)
        {
            string query = $"select * from RemoteFiles where UserId={idOwner}";
            var selectCmd = Connection.CreateCommand(query);

            return await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    return selectCmd.ExecuteQuery<RemoteFile>();
                }
            });
        }
        
        #endregion

        #region Settings

        /// <summary>
        /// Updates the setting when a stored row has the same LocalDbId, and inserts it otherwise.
        /// </summary>
        public async Task UpdateSettingAsync(SettingModel setting)
        {
            // All settings are read to decide this. A new setting whose LocalDbId is 0 is updated
            // instead of inserted only if some stored row has key 0.
            bool existsAlready = (await this.GetSettingsAsync()).FirstOrDefault(value => value.LocalDbId == setting.LocalDbId) != null;
            if (existsAlready)
            {
                await this.UpdateAsync(setting);
            }
            else
            {
                await this.InsertSettingAsync(setting);
            }
        }
        
        /// <summary>
        /// Waits for any open transaction, then inserts in its own transaction.
        /// </summary>
        public async Task InsertSettingAsync(SettingModel setting)
        {
            await Task.Run(() =>
            {
                WaitForEndTransaction();
                lock (m_ThreadLock)
                {
                    Connection.BeginTransaction();
                    Connection.Insert(setting);
                    Connection.Commit();
                }
            });
        }

        /// <summary>
        /// Returns every stored setting, unfiltered.
        /// </summary>
        public async Task<List<SettingModel>> GetSettingsAsync()
        {
            string query = $"select * from Settings";
            var selectCmd = Connection.CreateCommand(query);

            return await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    return selectCmd.ExecuteQuery<SettingModel>();
                }
            });
        }

        #endregion

        #region Users

        /// <summary>
        /// Stores the user and its login data together in one transaction, and returns the same
        /// user object.
        /// </summary>
        public async Task<CalraToUserModel> InserUserAsync(CalraToUserModel user)
        {
            return await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    Connection.RunInTransaction(() =>
                    {
                        // The link is copied from LoginData.ID before either insert, so that ID
                        // must already be set by the caller. A value assigned by the database
                        // during the insert would not reach LoginDataId.
                        user.LoginDataId = user.LoginData.ID;
                        Connection.Insert(user);
                        Connection.Insert(user.LoginData);
                    });
                }

                return user;
            });
        }

        /// <summary>
        /// userId is a LoginDatas.ID, not a LocalUserId. The user row and its login data are loaded
        /// with three queries, and null is returned unless both are found.
        /// </summary>
        public async Task<CalraToUserModel> GetUserByIdAsync(int userId)
        {
            string query = $"select CalraToUsers.LocalUserId from CalraToUsers inner join LoginDatas on LoginDatas.ID = CalraToUsers.LoginDataId where LoginDatas.ID = {userId}";
            var selectCmd = Connection.CreateCommand(query);

            int localUserId = await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    // sqlite-net's ExecuteScalar gives the default 0 when the join finds no row.
                    // The next query then looks for LocalUserId 0.
                    return selectCmd.ExecuteScalar<int>();
                }
            });
            
            query = $"select * from CalraToUsers where CalraToUsers.LocalUserId = {localUserId}";
            selectCmd = Connection.CreateCommand(query);

            var result = await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    return selectCmd.ExecuteQuery<CalraToUserModel>();
                }
            });
            
            if (result.Count > 0)
            {
                var user = result[0];

                // The login data is fetched by the given userId, which the join has already tied
                // to this user's LoginDataId.
                query = $"select * from LoginDatas where LoginDatas.ID = {userId}";
                selectCmd = Connection.CreateCommand(query);

                var loginResult = await Task.Run(() =>
                {
                    lock (m_ThreadLock)
                    {
                        return selectCmd.ExecuteQuery<LoginDataModel>();
                    }
                });
                if (loginResult.Count > 0)
                {
                    user.LoginData = loginResult[0];
                    return user;
                }
            }
            
            // Not found
            return null;
        }

        /// <summary>
        /// The same three-step lookup, keyed by user name. The name is bound as a ? parameter,
        /// while the ids in the later queries are placed in the text.
        /// </summary>
        public async Task<CalraToUserModel> GetUserByUsernameAsync(string username)
        {
            string query = "select CalraToUsers.LocalUserId from CalraToUsers inner join LoginDatas on LoginDatas.ID = CalraToUsers.LoginDataId where LoginDatas.UserName = ?";
            var selectCmd = Connection.CreateCommand(query, username);

            int localUserId = await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    return selectCmd.ExecuteScalar<int>();
                }
            });
            
            query = $"select * from CalraToUsers where CalraToUsers.LocalUserId = {localUserId}";
            selectCmd = Connection.CreateCommand(query);

            var result = await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    return selectCmd.ExecuteQuery<CalraToUserModel>();
                }
            });
            
            if (result.Count > 0)
            {
                var user = result[0];

                // Uses the LoginDataId stored on the user row.
                query = $"select * from LoginDatas where LoginDatas.ID = {user.LoginDataId}";
                selectCmd = Connection.CreateCommand(query);

                var loginResult = await Task.Run(() =>
                {
                    lock (m_ThreadLock)
                    {
                        return selectCmd.ExecuteQuery<LoginDataModel>();
                    }
                });
                if (loginResult.Count > 0)
                {
                    user.LoginData = loginResult[0];
                    return user;
                }
            }
            
            // Not found
            return null;
        }

        /// <summary>
        /// Two separate key-based updates with no shared transaction. The login data update still
        /// runs when the user row matches nothing.
        /// </summary>
        public async Task UpdateUserAsync(CalraToUserModel user)
        {
            await this.UpdateAsync(user);
            await this.UpdateAsync(user.LoginData);
        }
        
        #endregion
    }
}
