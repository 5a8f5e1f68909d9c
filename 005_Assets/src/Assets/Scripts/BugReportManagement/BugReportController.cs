/*
 * Builds and uploads a bug report, but only while the HTTP service reports being online. The
 * stored logs and the report details go as JSON into a fresh temp folder. That folder is zipped at
 * maximum compression into a ".report" file next to it and then deleted. The report object and the
 * archive path go to the API manager for sending. I/O errors are logged and swallowed; offline
 * calls return without any signal.
 */
using DependencyInjectionFramework;
using CalraTo.Api;
using CalraTo.App;
using CalraTo.BugReportManagement.Models;
using CalraTo.Data;
using CalraTo.FileManagement;
using CalraTo.Http;
using CalraTo.LogManagement.Models;
using CalraTo.SceneManagement;
using CalraTo.UserManagement;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace CalraTo.BugReportManagement
{
    public class BugReportController : BaseInjectingObject, IBugReportController
    {
        #region DEPENDENCIES
        private IPathManager m_PathManager;
        private IFileManager m_FileManager;
        private ISceneManager m_SceneManager;
        private IUserManager m_UserManager;
        private CalraToDbContext m_DbContext;
        private IApiManager m_ApiManager;
        private IHttpService m_HttpService;

        #endregion

        #region INITIALIZATION
        public override void InitializeDependencies()
        {
            InjectDependencies<IPathManager, IFileManager, ISceneManager, IUserManager, CalraToDbContext, IApiManager, IHttpService>();
            m_PathManager = Dependencies<IPathManager>();
            m_FileManager = Dependencies<IFileManager>();
            m_SceneManager = Dependencies<ISceneManager>();
            m_UserManager = Dependencies<IUserManager>();
            m_DbContext = Dependencies<CalraToDbContext>();
            m_ApiManager = Dependencies<IApiManager>();
            m_HttpService = Dependencies<IHttpService>();
        }
        #endregion

        public async Task SendBugReportAsync(string description)
        {
            if (m_HttpService.IsOnline)
            {
                try
                {

                    // A new GUID gives each report its own folder and archive name, so reports
                    // never overwrite each other.
                    string bugReportLocalID = Guid.NewGuid().ToString();
                    string reportFolderPath = Path.Combine(m_PathManager.TempPath, bugReportLocalID);
                    if (!Directory.Exists(reportFolderPath))
                    {
                        Directory.CreateDirectory(reportFolderPath);
                    }
                    ClientLog appLogs = await GetApplicationLogs();
                    await m_FileManager.SaveJsonAsync(appLogs, Path.Combine(reportFolderPath, "AppLogs.json"));
                    // Needs a logged-in ActiveUser and loaded AppSettings. The report itself
                    // tolerates null login or device data.
                    BugReportInformation report = new BugReportInformation(description, m_UserManager.ActiveUser.LoginData, CalraToApp.AppSettings.Device, m_SceneManager.GetActualScene());
                    await m_FileManager.SaveJsonAsync(report, Path.Combine(reportFolderPath, "BugReport.json"));

                    string outPathname = Path.Combine(m_PathManager.TempPath, bugReportLocalID + ".report");

                    FileStream fsOut = File.Create(outPathname);
                    ICSharpCode.SharpZipLib.Zip.ZipOutputStream zipStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(fsOut);

                    // 9 is SharpZipLib's highest compression level.
                    zipStream.SetLevel(9);

                    int folderOffset = reportFolderPath.Length;

                    try
                    {
                        await m_FileManager.CompressFolderAsync(reportFolderPath, zipStream, folderOffset);
                    }
                    finally
                    {
                        // With IsStreamOwner set, Close also closes the underlying FileStream. The
                        // finally block releases the archive file even when compression throws.
                        zipStream.IsStreamOwner = true;
                        zipStream.Close();
                    }

                    // The source folder is removed only after the archive is closed. The .report
                    // file stays on disk for the upload.
                    Directory.Delete(reportFolderPath, true);
                    await m_ApiManager.SendBugReportAsync(report, outPathname);
                }
                catch (IOException ex)
                {
                    Debug.LogError(ex.Message);
                }
            }
        }


        /// <summary>
        /// Copies every stored log row into an entry, keeping its order. The device ID falls back
        /// to 0 when none is set.
        /// </summary>
        private async Task<ClientLog> GetApplicationLogs()
        {

            List<LogModel> logsDb = await m_DbContext.GetAllLogsAsync();
            List<ClientLogEntry> listLogs = new List<ClientLogEntry>();
            for (int i = 0; i < logsDb.Count; i++)
            {
                ClientLogEntry logEntry = new ClientLogEntry
                {
                    EventDate = logsDb[i].EventDate,
                    IdAccount = logsDb[i].AccountId,
                    Level = logsDb[i].LogTypeStr,
                    Message = logsDb[i].Message,
                    StackTrace = logsDb[i].StackTrace,
                };
                listLogs.Add(logEntry);
            }

            return new ClientLog()
            {
                IdDevice = CalraToApp.AppSettings.Device.ID ?? 0,
                Items = listLogs,
                Version = Application.version
            };
        }
    }
}
