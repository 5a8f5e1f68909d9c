/*
 * Wraps the application's server REST API and a few outside downloads behind async methods. Each
 * method builds an endpoint address from the static templates below, sends it through the injected
 * HTTP service (usually with the active user's access token) and deserializes the JSON reply,
 * often on a thread-pool thread via Task.Run. Most failures are logged and turned into a null, -1,
 * 0 or unsigned-off result rather than thrown. Meeting calls choose between the Pipedrive,
 * Salesforce and plain OData paths from the active user's login data, and a successful add or
 * update writes back through the database context. InitializeDependencies must run before any
 * request method, because the service properties stay null until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DependencyInjectionFramework;
using CalraTo.BugReportManagement.Models;
using CalraTo.Crm;
using CalraTo.Crm.Pipedrive;
using CalraTo.Crm.Salesforce;
using CalraTo.Data;
using CalraTo.FileManagement.CalraToFiles.Dto;
using CalraTo.FileManagement.CalraToFiles.Enums;
using CalraTo.FileManagement.CalraToFiles.Models;
using CalraTo.Http;
using CalraTo.LocalizationManagement;
using CalraTo.MeetingsManagement.Models;
using CalraTo.ShareFilesManagement.Models;
using CalraTo.UserManagement.Models;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using CalraTo.Assets.Scripts.UserManagement.Models;
using CalraTo.DeviceManagement.Models;
using CalraTo.UserManagement;

namespace CalraTo.Api
{
    /// <summary>
    /// Static members (the address templates, the bug report events and ServerUrl) are shared by
    /// every instance. The HTTP service, user manager and database context are per instance and are
    /// resolved through the injection framework.
    /// </summary>
    public class ApiManager : BaseInjectingObject, IApiManager
    {
        /// <summary>
        /// The three bases are resolved once, when the type initializes, so changing the
        /// environment variable afterwards has no effect. Static initializers run in textual order,
        /// so every template declared below already sees the resolved bases.
        /// </summary>
        public static readonly string BASE_INFO_SERVER_ADDR = ServerUrl("https://app.server.example/");
        public static readonly string BASE_ADDR = ServerUrl("https://app.server.example/");
        public static readonly string BASE_HANDLER_ADDR = ServerUrl("https://app.server.example/");

        /// <summary>The address on the server set by env CALRATO_SERVER_URL, else the address as given.</summary>
        public static string ServerUrl(string url)
        {
            // When the variable is unset or empty, the address is returned untouched.
            string server = Environment.GetEnvironmentVariable("CALRATO_SERVER_URL");
            return string.IsNullOrEmpty(server) ? url : System.Text.RegularExpressions.Regex.Replace(url, "^([a-z]+://)?[^/]*", server.TrimEnd('/'));
        }

        /// <summary>
        /// {0} takes the platform name when the template is filled with string.Format.
        /// </summary>
        private static string SERVER_INFO_ADDR = BASE_INFO_SERVER_ADDR + "api/server/info?platform={0}";

        /// <summary>
        /// The handler download templates take the item id as {0}.
        /// </summary>
        private static string DOWNLOAD_PRESENTATION_HANDLER_NEW = BASE_HANDLER_ADDR + "api/download/presentation/{0}";
        private static string DOWNLOAD_PRESENTATION_THUMBNAIL_HANDLER_NEW = BASE_HANDLER_ADDR + "api/download/presentation/thumbnail/{0}";
        private static string DOWNLOAD_SKIN_HANDLER_NEW = BASE_HANDLER_ADDR + "api/download/skin/{0}";
        private static string DOWNLOAD_SKIN_THUMBNAIL_HANDLER_NEW = BASE_HANDLER_ADDR + "api/download/skin/thumbnail/{0}";
        private static string DOWNLOAD_FORM_PACK_HANDLER_NEW = BASE_HANDLER_ADDR + "api/download/form/{0}";
        /// <summary>
        /// The upload ticket and upload templates use the handler base, like the downloads, not the
        /// main API base.
        /// </summary>
        private static string GET_UPLOAD_FILE_TICKET_ADDR = BASE_HANDLER_ADDR + "api/upload/ticket/{0}";
        private static string ADD_UPLOAD_FILE_TICKET_ADDR = BASE_HANDLER_ADDR + "api/upload/ticket";
        private static string UPLOAD_FILE_ADDR = BASE_HANDLER_ADDR + "api/upload/{0}";
        /// <summary>
        /// The ping template uses the info base and has no placeholders.
        /// </summary>
        private static string PING_ADDR = BASE_INFO_SERVER_ADDR + "api/server/ping";

        /// <summary>
        /// OAuth token endpoint; both GetOAuthDataAsync overloads post form data here.
        /// </summary>
        private static string TOKEN_ADDR = BASE_ADDR + "token";
        private static string USERINFO_ADDR = BASE_ADDR + "api/Account/Info";
        private static string RESET_PASSWORD_ADDR = BASE_ADDR + "api/Account/ResetPassword?email={0}";
        private static string SUBMIT_MEETING_DATA_ADDR = BASE_ADDR + "api/Meeting";
        private static string GET_ASSETS_BUNDLE_VERSION = BASE_ADDR + "api/AssetBundle/Version?url={0}";
        /// <summary>
        /// {0} is the bundle branch ("asset-bundles" or "asset-bundles-stage") and {1} is the
        /// platform. The apiVersion query value is fixed inside the template.
        /// </summary>
        private static string GET_ALL_ASSETS_BUNDLE_VERSION = BASE_ADDR + "api/files/assets?stage={0}&platform={1}&apiVersion=1U2_1";
        private static string GET_STORE = BASE_ADDR + "api/Files?store={0}&idAccount={1}";
        /// <summary>
        /// The placeholders follow the GetThumbnailUrl parameter order: size, store, store path,
        /// type.
        /// </summary>
        private static string GET_THUMBNAIL = BASE_ADDR + "api/Files/Thumbnail?size={0}&store={1}&storePath={2}&type={3}";
        /// <summary>
        /// The placeholders appear out of order in the text ({1}, {2}, {3}, then {0} for size), so
        /// callers pass arguments in the same order as for the thumbnail template.
        /// GetDirectoryBackgroundUrl relies on the exact "&amp;storePath=" substring here.
        /// </summary>
        private static string GET_DIRECTORY_BACKGROUND = BASE_ADDR + "api/Files/directory-background?store={1}&storePath={2}&type={3}&size={0}";	//Directory background
        /// <summary>
        /// The template already ends in a query string, so GetFileUrl appends its extra parameter
        /// with "&amp;".
        /// </summary>
        private static string GET_FILE = BASE_ADDR + "api/Files/download/{0}?version={1}";
        private static string GET_AVATAR = BASE_ADDR + "api/account/Image/{0}?size={1}";
        private static string GET_COMPANY_LOGO = BASE_ADDR + "img/logo?s={0}";
        private static string REGISTER_DEVICE_ADDR = BASE_ADDR + "api/Devices/Register";
        private static string GET_SF_EVENTS_ADDR = BASE_ADDR + "api/Salesforce/Events";
        private static string GET_ASSETBUNDLE = BASE_HANDLER_ADDR + "api/AssetBundle/Download?url={0}";

        private static string ADD_CLIENT_LOG = BASE_ADDR + "api/ClientLogs";

        private static string ADD_BUG_REPORT = BASE_ADDR + "api/BugReports2";
        /// <summary>
        /// {0} is the id the server returned for a newly created bug report.
        /// </summary>
        private static string ATTACH_BUG_REPORT = BASE_ADDR + "api/BugReports/AttachFile?id={0}";

        /// <summary>
        /// Per-instance lock taken around the bug report file read in AttachBugReportFileAsync, so
        /// concurrent attach calls on one instance read their files one at a time.
        /// </summary>
        private object m_ThreadLock = new object();

        /// <summary>
        /// Both events are static, so subscribers hear about uploads from every instance.
        /// Completion fires only after the attachment upload returns status 200.
        /// </summary>
        public static event Action OnSendBugReportCompleted;
        /// <summary>
        /// The string argument is the raw body of the failing response: from the create request, or
        /// from the attach request when that upload fails.
        /// </summary>
        public static event EventHandler<string> OnSendBugReportError;
        /// <inheritdoc />
        public async Task SendBugReportAsync(BugReportInformation bugReport, string bugReportFilePath)
        {
            // A null DeviceID is sent as 0. The remaining fields copy straight from the report
            // information.
            var reportData = new BugReportDataModel()
            {
                IdContentMetadata = bugReport.PresentationID,
                IdDevice = bugReport.DeviceID ?? 0,
                SlideNumber = bugReport.Slide,
                AppVersion = bugReport.AppVersion,
                AppVersionCode = bugReport.AppVersionCode,
                ContentVersion = bugReport.PresentationVersion,
                Description = bugReport.BugDescription,
            };

            // Serialization runs on the thread pool, off the calling thread.
            string jsonBugReportData = await Task.Run(() => JsonConvert.SerializeObject(reportData));

            // The using block keeps the create response alive until the awaited attachment step
            // below has finished.
            using (HttpResponse response = await m_HttpService.DoRequestAsync(new PostRequest(ADD_BUG_REPORT, jsonBugReportData, m_UserManager.ActiveUser.AccessToken)))
            {
                // Creation is the first of two steps. The file is attached only after the server
                // has created the report and returned it with its Id.
                if (!response.ErrorOccurred)
                {
                    try
                    {
                        var responseData = JsonConvert.DeserializeObject<BugReportDataModel>(response.Text);
                        // Exceptions from parsing the reply or from the whole attach step,
                        // including a failed file read, land in the catch below. The catch reports
                        // the create response text, not the attachment's.
                        await AttachBugReportFileAsync(responseData.Id, bugReportFilePath);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError(ex.Message);
                        OnSendBugReportError?.Invoke(this, response.Text);
                    }
                }
                else
                {
                    Debug.LogError("SendBugReportAsync error:" + response.Text);
                    OnSendBugReportError?.Invoke(this, response.Text);
                }

            }
        }

        /// <summary>
        /// Public, so it can also attach a file to a report id obtained elsewhere. It reports its
        /// outcome through the same static events rather than a return value.
        /// </summary>
        public async Task AttachBugReportFileAsync(string bugReportID, string bugReportFilePath)
        {
            string attachBugReportUrl = string.Format(ATTACH_BUG_REPORT, bugReportID);

            // The whole file is read into memory on a thread-pool thread, under m_ThreadLock.
            var fileData = await Task.Run(() =>
            {
                lock (m_ThreadLock)
                {
                    return System.IO.File.ReadAllBytes(bugReportFilePath);
                }
            });

            // The file bytes go as one multipart section named "bug_report".
            var formData = new List<IMultipartFormSection> { new MultipartFormDataSection("bug_report", fileData) };
            // This request goes straight through UnityWebRequest rather than the HTTP service, so
            // the bearer header is set by hand on the next line.
            using (var www = UnityWebRequest.Post(attachBugReportUrl, formData))
            {
                www.SetRequestHeader("Authorization", "Bearer " + m_UserManager.ActiveUser.AccessToken);

                await www.SendWebRequest();

                using (var response = new HttpResponse(www))
                {
                    // Only exactly 200 counts as success; any other status, even another 2xx code,
                    // raises the error event.
                    if (response.StatusCode == 200)
                        OnSendBugReportCompleted?.Invoke();
                    else
                    {
                        Debug.LogError($"AttachBugReportFileAsync error (status code: {response.StatusCode}):{response.Text}");
                        OnSendBugReportError?.Invoke(this, response.Text);
                    }
                }
            }
        }

        #region Dependency Injection

        private IHttpService m_HttpService { get; set; }

        private IUserManager m_UserManager { get; set; }

        private CalraToDbContext m_DbContext { get; set; }

        /// <summary>
        /// Injects the three services and then reads each one into its property. Every request
        /// method dereferences these, so this must be called first.
        /// </summary>
        public override void InitializeDependencies()
        {
            InjectDependencies<IHttpService, IUserManager, CalraToDbContext>();

            m_HttpService = Dependencies<IHttpService>();
            m_UserManager = Dependencies<IUserManager>();
            m_DbContext = Dependencies<CalraToDbContext>();
        }
        #endregion

        /// <summary>
        /// Sends no access token. The outcome is only logged, and the task completes normally
        /// either way, so callers cannot tell success from failure.
        /// </summary>
        public async Task PingToServer()
        {
            // The template has no placeholders, so Format returns it unchanged.
            string requestUrl = string.Format(PING_ADDR);

            using (var response = await m_HttpService.DoRequestAsync(new GetRequest(requestUrl, "")))
            {
                if (response.ErrorOccurred)
                {
                    Debug.LogWarning("<color=red>Ping to server failed:</color>" + response.Text);
                    return;
                }

                Debug.Log("<color=green>Ping to server success.</color>");
            }
        }

        /// <summary>
        /// Returns the server's id for the device, or -1 when the request fails or the body is not
        /// a JSON integer. A body of "42" yields 42.
        /// </summary>
        public async Task<int> RegisterDeviceAsync(Device device)
        {
            // The device's OS-specific identifier is sent as the Id field.
            string stringContent = JsonConvert.SerializeObject(new DeviceData()
            {
                Id = device.OsSpecificIdDevice,
                Name = device.Name,
                DeviceType = device.DeviceType,
            });

            using (var response = await m_HttpService.DoRequestAsync(new PostRequest(REGISTER_DEVICE_ADDR, stringContent, m_UserManager.ActiveUser.AccessToken)))
            {
                if (response.ErrorOccurred)
                    return -1;

                int id = -1;
                try
                {
                    id = JsonConvert.DeserializeObject<int>(response.Text);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[{this.GetType()}]: Can not deserialize device id. ({ex.Message})");
                }

                return id;
            }
        }

        /// <summary>
        /// Returns null both on an HTTP error and on a body that will not deserialize.
        /// </summary>
        public async Task<FileSystemDto> GetStoreAsync(Storages store, int userId, string accessToken)
        {
            // The Storages value is sent as its integer in the store query parameter.
            string getStoreUrl = string.Format(GET_STORE, (int)store, userId);
            using (var response = await m_HttpService.DoRequestAsync(new GetRequest(getStoreUrl, accessToken)))
            {
                if (!response.ErrorOccurred)
                {
                    FileSystemDto folder = null;
                    try
                    {
                        string json = response.Text;
                        folder = await Task.Run(() => JsonConvert.DeserializeObject<FileSystemDto>(json));
                        // Copies the response's LastModified onto the DTO. A body of "null"
                        // deserializes to null, makes this line throw, and is caught, so the
                        // method returns null.
                        folder.LastModified = response.LastModified;
                    }
                    catch(Exception ex)
                    {
                        Debug.LogError($"[ApiManager]: Failed to deserialize store. Returning null. ({ex.Message})");
                    }

                    return folder;
                }
                else
                {
                    Debug.LogError($"[ApiManager]: Error occurred while getting store (Code: {response.StatusCode}).");
                    return null;
                }
            }
        }

        /// <summary>
        /// release selects the production bundle branch; false selects the stage branch.
        /// </summary>
        public async Task<List<AssetBundleInfoModel>> GetAllAssetsBundleVersionAsync(bool release, string platformName, string accessToken)
        {
            string branchName = release ? "asset-bundles" : "asset-bundles-stage";
            string getAssetsBundleVersion = string.Format(GET_ALL_ASSETS_BUNDLE_VERSION, branchName, platformName);

            using (var response = await m_HttpService.DoRequestAsync(new GetRequest(getAssetsBundleVersion, accessToken)))
            {
                if (!response.ErrorOccurred)
                {
                    List<AssetBundleInfoModel> bundles = null;
                    try
                    {
                        string json = response.Text;
                        bundles = await Task.Run(() => JsonConvert.DeserializeObject<List<AssetBundleInfoModel>>(json));
                    }
                    catch
                    {
                        Debug.LogError($"[ApiManager]: Failed to deserialize AssetBundleVersionInfos. Returning null.");
                    }

                    return bundles;
                }
                else
                {
                    Debug.LogError($"[ApiManager]: Error occurred while getting AssetBundleVersionInfos (Code: {response.StatusCode}).");
                    return null;
                }
            }
        }

        /// <summary>
        /// Exports the first sheet (gid=0) of the given spreadsheet id as CSV text, without an
        /// access token. Returns null on any HTTP error.
        /// </summary>
        public async Task<string> DownloadLanguageFileFromGoogleDrive(string id)
        {
            string requestUrl = $"https://docs.google.com/spreadsheets/d/{id}/export?format=csv&id={id}&gid=0";
            using (var response = await m_HttpService.DoRequestAsync(new GetRequest(requestUrl, "")))
            {
                if (!response.ErrorOccurred)
                {
                    return response.Text;
                }
                else
                {
                    Debug.LogError($"[ApiManager]: Failed to download language file. Returning null.");
                    return null;
                }

            }
        }

        /// <summary>
        /// Example: id 7, version 3, quality 2 gives
        /// ".../download/7?version=3&amp;prefferedQuality=2".
        /// </summary>
        public string GetFileUrl(int id, int version, int quality)
        {
            return string.Format(GET_FILE, id, version) + "&prefferedQuality=" + quality;
        }

        public string GetAssetBundleUrl(string assetUrl)
        {
            return string.Format(GET_ASSETBUNDLE, assetUrl);
        }

        public string GetThumbnailUrl(int thumbnailSize, int store, string storePath, int type)
        {
            return string.Format(GET_THUMBNAIL, thumbnailSize, store, storePath, type);
        }

        /// <summary>
        /// Same arguments as GetThumbnailUrl, but the storePath parameter is dropped when the path
        /// is empty.
        /// </summary>
        public string GetDirectoryBackgroundUrl(int thumbnailSize, int store, string storePath, int type)
        {
            string url = string.Format(GET_DIRECTORY_BACKGROUND, thumbnailSize, store, storePath, type);
            if (string.IsNullOrEmpty(storePath))
            {
                // With an empty path, Format yields "...&storePath=&type=1&size=..." and removing
                // "&storePath=" leaves "...&type=1&size=...". A null path formats as empty text
                // too, so it takes the same route.
                url = url.Replace("&storePath=", "");
            }
            return url;
        }

        /// <summary>
        /// Sends no token. Returns null on an HTTP error or a deserialization failure, and both are
        /// logged.
        /// </summary>
        public async Task<List<LocalizationEntity>> GetLocalizationsAsync()
        {
            string requestUrl = string.Format(GET_LOCALIZATIONS);

            Debug.Log($"[API Localization] Downloading localization.");

            using (var response = await m_HttpService.DoRequestAsync(new GetRequest(requestUrl, "")))
            {
                if (response.ErrorOccurred)
                {
                    Debug.LogError("[API Localization] GetLocalizationsAsync error:" + response.Text);
                    return null;
                }

                try
                {
                    string responseText = response.Text;
                    return await Task.Run(() => JsonConvert.DeserializeObject<List<LocalizationEntity>>(responseText));
                }
                catch (Exception ex)
                {
                    Debug.LogError("[API Localization] GetLocalizationsAsync exception: " + ex.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// Same request as GetLocalizationsAsync, but it hands back the raw JSON text without
        /// parsing it.
        /// </summary>
        public async Task<string> GetLocalizationsJsonAsync()
        {
            string requestUrl = string.Format(GET_LOCALIZATIONS);

            Debug.Log($"[API Localization] Downloading localization json.");

            using (var response = await m_HttpService.DoRequestAsync(new GetRequest(requestUrl, "")))
            {
                if (response.ErrorOccurred)
                {
                    Debug.LogError("[API Localization] GetLocalizationsJsonAsync error:" + response.Text);
                    return null;
                }

                try
                {
                    return response.Text;
                }
                catch (Exception ex)
                {
                    Debug.LogError("[API Localization] GetLocalizationsJsonAsync exception: " + ex.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns 0 on an HTTP error or a parse failure, so a real server version of 0 cannot be
        /// told apart from a failure.
        /// </summary>
        public async Task<int> GetLocalizationServerVersionAsync()
        {
            string requestUrl = string.Format(GET_LOCALIZATIONS_VERSION);

            Debug.Log($"[API Localization] Downloading localization version from server.");

            using (var response = await m_HttpService.DoRequestAsync(new GetRequest(requestUrl, "")))
            {
                if (response.ErrorOccurred)
                {
                    Debug.LogError("[API Localization] GetLocalizationServerVersionAsync error:" + response.Text);
                    return 0;
                }

                try
                {
                    string responseText = response.Text;
                    // The version comes back in the entity's Czech property and is converted with
                    // Convert.ToInt32.
                    return Convert.ToInt32((await Task.Run(() => JsonConvert.DeserializeObject<LocalizationEntity>(responseText))).Czech);
                }
                catch (Exception ex)
                {
                    Debug.LogError("[API Localization] GetLocalizationServerVersionAsync exception: " + ex.Message);
                    return 0;
                }
            }
        }

        /// <summary>
        /// {0} is the owner id. {1}-{3} and {4}-{6} are year, month and day of the start and end
        /// bounds; the ":00" format pads month and day to two digits, so month 3 becomes "03".
        /// </summary>
        private static string MEETING_LIST_OLD = BASE_ADDR + @"/odata/Meetings?$filter=IdOwner eq {0} and IdFileLink eq null and StartLocal ge {1}-{2:00}-{3:00}T00:00:00.000Z and StartLocal lt {4}-{5:00}-{6:00}T00:00:00.000Z&$expand=Exports,PresentationMeetings($expand=ContentMetadata($select=Filename, IsDeleted))&$select=Id,Title,Description,NextSteps,Results,IdOwner,Start,End,StartLocal,EndLocal";
        /// <summary>
        /// History query: the owner's meetings with no file link, newest StartLocal first, paged by
        /// $top={1} and $skip={2}. Exports and presentation metadata are expanded inline.
        /// </summary>
        private static string MEETING_LIST = BASE_ADDR + @"/odata/Meetings?$filter=IdOwner eq {0} and IdFileLink eq null&$expand=Exports,PresentationMeetings($expand=ContentMetadata($select=Filename, IsDeleted))&$select=Id,Title,Description,NextSteps,Results,IdOwner,Start,End,StartLocal,EndLocal&$top={1}&$skip={2}&$orderby=StartLocal desc";
        /// <summary>
        /// OData entity address for one meeting; {0} is its server Id.
        /// </summary>
        private static string MEETING_PATCH = BASE_ADDR + "/odata/Meetings({0})";
        /// <summary>
        /// Whole-meeting PATCH target used by UpdateMeetingAsync when the meeting carries a CRM
        /// export.
        /// </summary>
        private static string MEETING_PATCH_WITH_SF = BASE_ADDR + "/api/Meeting";
        private static string CHANGE_PASSWORD = BASE_ADDR + "api/Account/ChangePassword";
        /// <summary>
        /// {0} is the limit, {1} the start offset and {2} the date. This matches the (top, skip,
        /// date) argument order used in GetMeetingListAsync. Only unfinished activities are
        /// requested, sorted by due date and time.
        /// </summary>
        private static string GET_PIPEDRIVE_MEETINGS_BY_LIMIT_PLANNED = BASE_ADDR + @"api/pipedrive/meetings?startDate={2}&isDone=false&start={1}&limit={0}&sort=due_date ASC,due_time ASC";
        /// <summary>
        /// Same placeholder order as the Pipedrive template: {0} top, {1} skip, {2} start date.
        /// </summary>
        private static string GET_SALESFORCE_MEETINGS_BY_LIMIT_PLANNED = BASE_ADDR + @"api/Salesforce/EventsAll?startDate={2}&isDone=false&orderByEntity=StartDateTime&desc=false&top={0}&skip={1}";
        private static string API_LOGGER = BASE_ADDR + "api/userLogs/logs";
        private static string API_LOGGER_LOG_EVENT = BASE_ADDR + @"api/userLogs/Log?action={0}";
        private static string REMOTE_FILES_LIST = BASE_ADDR + "api/content/shared";

        //localization 
        private static string GET_LOCALIZATIONS = BASE_ADDR + @"/api/localizations?name=clientapp";
        /// <summary>
        /// Same localization endpoint as the template above, narrowed to the languageVersion key.
        /// </summary>
        private static string GET_LOCALIZATIONS_VERSION = BASE_ADDR + @"/api/localizations?name=clientapp&key=languageVersion";

        /// <summary>
        /// Planned meetings for a CRM user come from that CRM's endpoint. History for a CRM user
        /// comes from the server's meeting list, mapped with its CRM exports. Users without a CRM
        /// get the plain OData list. Pipedrive is checked first, so it wins when both CRM flags are
        /// set.
        /// </summary>
        public async Task<List<Meeting>> GetMeetingListAsync(bool planned, int idOwner, int top, int skip)
        {
            if (m_UserManager.ActiveUser.LoginData.IsLoggedWithCrm)
            {
                if (m_UserManager.ActiveUser.LoginData.IsLoggedWithPipedrive)
                {
                    if (planned)
                    {
                        // The start date is the device's local date, formatted as yyyy-MM-dd.
                        string requestUrl = string.Format(GET_PIPEDRIVE_MEETINGS_BY_LIMIT_PLANNED, top, skip, DateTime.Today.ToString("yyyy-MM-dd"));

                        using (HttpResponse response = await m_HttpService.DoRequestAsync(new GetRequest(requestUrl, m_UserManager.ActiveUser.AccessToken)))
                        {
                            return await HandlePipedriveResponse(response, top, skip);
                        }
                    }
                    else
                    {
                        string requestUrl = string.Format(MEETING_LIST, idOwner, top, skip);

                        using (HttpResponse response = await m_HttpService.DoRequestAsync(new GetRequest(requestUrl, m_UserManager.ActiveUser.AccessToken)))
                        {
                            if (response.ErrorOccurred)
                            {
                                Debug.LogError("GetMeetingListAsync - Pipedrive history error::" + response.Text);
                                return null;
                            }

                            // The provider string must match the Crm value on the exports, since
                            // HandleExternalMeetingsResponse filters on it.
                            return await HandleExternalMeetingsResponse(response, "Pipedrive");
                        }
                    }
                }
                else if (m_UserManager.ActiveUser.LoginData.IsLoggedWithSalesForce)
                {
                    if (planned)
                    {
                        string requestUrl = string.Format(GET_SALESFORCE_MEETINGS_BY_LIMIT_PLANNED, top, skip, DateTime.Today.ToString("yyyy-MM-dd"));

                        using (HttpResponse response = await m_HttpService.DoRequestAsync(new GetRequest(requestUrl, m_UserManager.ActiveUser.AccessToken)))
                        {
                            return await HandleSalesforceResponse(response, top, skip);
                        }
                    }
                    else
                    {
                        string requestUrl = string.Format(MEETING_LIST, idOwner, top, skip);

                        using (HttpResponse response = await m_HttpService.DoRequestAsync(new GetRequest(requestUrl, m_UserManager.ActiveUser.AccessToken)))
                        {
                            if (response.ErrorOccurred)
                            {
                                Debug.LogError("GetMeetingListAsync - Salesforce history error: (" + response.StatusCode + ") " + response.Text);
                                return null;
                            }

                            return await HandleExternalMeetingsResponse(response, "Salesforce");
                        }
                    }
                }
                else
                {
                    // Reached when the CRM flag is set but neither provider flag is, and it yields
                    // null.
                    Debug.LogError("Crm for getting meetings is not implemented");
                    return null;
                }
            }
            else
            {
                string requestUrl = string.Format(MEETING_LIST, idOwner, top, skip);

                using (HttpResponse response = await m_HttpService.DoRequestAsync(new GetRequest(requestUrl, m_UserManager.ActiveUser.AccessToken)))
                {
                    if (response.ErrorOccurred)
                    {
                        Debug.LogError("GetMeetingListAsync error:" + response.Text);
                        return null;
                    }

                    try
                    {
                        string responseText = response.Text;
                        // The OData wrapper's value list is returned as is, with no CRM mapping.
                        return (await Task.Run(() => JsonConvert.DeserializeObject<oDataResult<List<Meeting>>>(responseText))).value;
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError("GetMeetingListAsync exception: " + ex.Message);
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Deserializes history meetings and attaches CrmExport data for the given provider. Any
        /// exception, including a null value list, turns the whole result into null.
        /// </summary>
        private async Task<List<Meeting>> HandleExternalMeetingsResponse(HttpResponse response, string crmProvider)
        {
            try
            {
                string responseText = response.Text;
                var externalMeetingsData = await Task.Run(() => JsonConvert.DeserializeObject<oDataResult<List<ExternalMeeting>>>(responseText));

                List<Meeting> meetingsData = new List<Meeting>();
                foreach (var externalMeeting in externalMeetingsData.value)
                {
                    // Only the first export whose Crm equals the provider is used. Meetings
                    // without one are still added below, without CRM data.
                    var crmExport = externalMeeting.Exports.FirstOrDefault(x => x.Crm == crmProvider);
                    if (crmExport != null)
                    {
                        string crmKey = "";
                        Dictionary<string, object> dataParameters = null;

                        // Pipedrive takes its key from CrmKey. Salesforce takes it from EventId
                        // and gets a parameter dictionary, which the WhoId and WhatId lines below
                        // fill in.
                        switch (crmProvider)
                        {
                            case "Pipedrive":
                                crmKey = crmExport.CrmKey;
                                break;
                            case "Salesforce":
                                crmKey = crmExport.EventId;
                                dataParameters = new Dictionary<string, object>();
                                break;
                            default:
                                Debug.LogError("CRM provider not recognized.");
                                break;
                        }

                        externalMeeting.CrmEventId = crmKey;
                        externalMeeting.CrmExport = new CrmExport()
                        {
                            Id                  = crmKey,
                            Data                = dataParameters,
                            Completed           = true,
                            Provider            = crmProvider
                        };

                        // Data is non-null only in the Salesforce case, which is why the Adds are
                        // guarded by the same provider test.
                        if (crmProvider == "Salesforce")
                        {
                            externalMeeting.CrmExport.Data.Add("WhoId", crmExport.WhoId);
                            externalMeeting.CrmExport.Data.Add("WhatId", crmExport.WhatId);
                        }
                    }

                    meetingsData.Add(externalMeeting);
                }

                return meetingsData;
            }
            catch (Exception ex)
            {
                Debug.LogError("GetMeetingListAsync exception: " + ex.Message);
                return null;
            }
            finally
            {
                response?.Dispose();
            }
        }
        /// <summary>
        /// Returns quietly when no user is logged in. On success it stores the server id and
        /// Synced=true on the local database row; on any failure the row is left as it was.
        /// </summary>
        public async Task AddMeetingAsync(Meeting meeting)
        {
            if (m_UserManager.ActiveUser == null)
            {
                return;
            }

            if(meeting.CrmExport != null)
            {
                // Copies the export id onto the meeting before serialization, so the server
                // receives it.
                meeting.CrmEventId = meeting.CrmExport.Id;
            }
            string stringContent = JsonConvert.SerializeObject(meeting);

            string requestUrl = string.Format(SUBMIT_MEETING_DATA_ADDR);

            using (var response = await m_HttpService.DoRequestAsync(new PostRequest(requestUrl, stringContent, m_UserManager.ActiveUser.AccessToken)))
            {
                if (response.ErrorOccurred)
                {
                    Debug.LogError("AddMeetingAsync error:" + response.Request.error);
                }
                else
                {
                    try
                    {
                        string responseText = response.Text;
                        // The reply maps client-side meeting ids to server ids, for example
                        // {"abc": 15}.
                        var receivedData = await Task.Run(() => JsonConvert.DeserializeObject<Dictionary<string, long>>(responseText));

                        Meeting insertedMeeting = null;
                        // The local row is found by owner and start time for plain meetings, or by
                        // owner and CRM export id for CRM meetings.
                        if (meeting.CrmExport == null)
                        {
                            insertedMeeting = await m_DbContext.GetMeetingAsync(meeting.IdOwner, meeting.StartLocal);
                        }
                        else
                        {
                            insertedMeeting = await m_DbContext.GetCrmMeetingAsync(meeting.IdOwner, meeting.CrmExport.Id);
                        }
                        if (insertedMeeting != null)
                        {
                            meeting.LocalDbId = insertedMeeting.LocalDbId;

                            if (meeting.CrmExport != null)
                            {
                                meeting.CrmEventId = meeting.CrmExport.Id;
                                meeting.CrmExport.Completed = true;
                                var data = await m_DbContext.GetCrmExportTableAsync(meeting.CrmEventId);
                                // Stores the server id for this ClientId, or 0 when the reply
                                // lacks it, on the export table row.
                                data.MeetingId = receivedData.ContainsKey(meeting.ClientId)
                                    ? (int)receivedData[meeting.ClientId]
                                    : default(int);
                                data.MeetingLocalDbId = meeting.LocalDbId;
                                data.Completed = true;
                                // The meeting's CrmExport is rebuilt from the updated row so that
                                // both carry the same values.
                                meeting.CrmExport = data.ToCrmExport();

                                await m_DbContext.UpdateCrmExportAsync(data);
                            }

                            // With the reply {"abc": 15} and ClientId "abc", the meeting's Id
                            // becomes 15. Synced is set and saved even when the key is missing.
                            if (receivedData.ContainsKey(meeting.ClientId)) { meeting.Id = (int)receivedData[meeting.ClientId]; }
                            meeting.Synced = true;
                            await m_DbContext.UpdateAsync(meeting);
                        }
                        else
                        {
                            Debug.LogError("AddMeetingAsync meeting to sync not in DB");
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError("AddMeetingAsync exception: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// A plain meeting is patched through OData with only its four editable text fields. A CRM
        /// meeting sends the whole serialized meeting to the API endpoint. Both requests pass the
        /// meeting's etag.
        /// </summary>
        public async Task UpdateMeetingAsync(Meeting meeting)
        {
            string requestUrl = "";
            HttpResponse response;

            if(meeting.CrmExport == null)
            {
                requestUrl = string.Format(MEETING_PATCH, meeting.Id);
                // Microsoft date format is applied to this request's serializer settings.
                var jsonSerializerSettings = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };

                var updateMeetingData = new Dictionary<string, System.Object>() {
                    { "Title", meeting.Title},
                    { "Description", meeting.Description},
                    {"NextSteps", meeting.NextSteps},
                    {"Results", meeting.Results}
                };
                string stringContent = JsonConvert.SerializeObject(updateMeetingData, jsonSerializerSettings);

                response = await m_HttpService.DoRequestAsync(new PatchRequest(requestUrl, stringContent, meeting.etag, m_UserManager.ActiveUser.AccessToken));
            }
            else
            {
                requestUrl = MEETING_PATCH_WITH_SF;
                string stringContent = JsonConvert.SerializeObject(meeting);

                response = await m_HttpService.DoRequestAsync(new PatchRequest(requestUrl, stringContent, meeting.etag, m_UserManager.ActiveUser.AccessToken));
            }
            
            if (response != null && !response.ErrorOccurred)
            {
                try
                {
                    string responseText = response.Text;
                    // The parsed result is discarded. A body that is not valid Meeting JSON throws
                    // here, which skips the Synced update below.
                    await Task.Run(() => JsonConvert.DeserializeObject<Meeting>(responseText));
                    meeting.Synced = true;
                    await m_DbContext.UpdateAsync(meeting);
                }
                catch (Exception ex)
                {
                    Debug.LogError("UpdateMeetingAsync exception: " + ex.Message);
                }
            }
            else
            {
                Debug.LogError("UpdateMeetingAsync error:" + response.Request.error);
            }

            // There is no using block here, so the response is disposed by hand after both
            // branches.
            response?.Dispose();
        }

        /// <summary>
        /// Parses the Salesforce activity list and hands it, with the paging values, to the
        /// Salesforce controller through HandleCrmResponse.
        /// </summary>
        private async Task<List<Meeting>> HandleSalesforceResponse(HttpResponse response, int top, int skip)
        {
            if (response.ErrorOccurred)
            {
                Debug.LogError("GetMeetingListAsync-Salesforce error:" + response.Text);
                return null;
            }

            try
            {
                string responseText = response.Text;
                var activities = await Task.Run(() => JsonConvert.DeserializeObject<List<SalesforceActivity>>(responseText));

                CrmGetMeetingsArgs crmArgs = new CrmGetMeetingsArgs()
                {
                    SalesforceMeetings      = activities,
                    Top                     = top,
                    Skip                    = skip,
                    Provider                = "Salesforce"
                };

                return await HandleCrmResponse(crmArgs);
            }
            catch (Exception ex)
            {
                Debug.LogError("GetMeetingListAsync-Salesforce exception: " + ex.Message);
                return null;
            }
            finally
            {
                response?.Dispose();
            }
        }

        /// <summary>
        /// Parses Pipedrive's wrapper. A null Data list, for example when there are no activities,
        /// returns null before any conversion.
        /// </summary>
        private async Task<List<Meeting>> HandlePipedriveResponse(HttpResponse response, int top, int skip)
        {
            if (response.ErrorOccurred)
            {
                Debug.LogError("GetMeetingListAsync-Pipedrive error:" + response.Text);
                return null;
            }

            try
            {
                string responseText = response.Text;
                var pdResp = await Task.Run(() => JsonConvert.DeserializeObject<PipedriveResponse<List<PipedriveActivity>>>(responseText));

                if (pdResp.Data == null)
                    return null;

                CrmGetMeetingsArgs crmArgs = new CrmGetMeetingsArgs()
                {
                    PipedriveResponse       = pdResp,
                    Top                     = top,
                    Skip                    = skip,
                    Provider                = "Pipedrive"
                };

                return await HandleCrmResponse(crmArgs);
            }
            catch (Exception ex)
            {
                Debug.LogError("GetMeetingListAsync-Pipedrive exception: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Chooses a controller from the provider string. An unknown provider, or any exception the
        /// controller throws, yields null after logging.
        /// </summary>
        private async Task<List<Meeting>> HandleCrmResponse(CrmGetMeetingsArgs args)
        {
            BaseProviderController controller  = null;
            switch (args.Provider)
            {
                case "Salesforce":
                    controller = new SalesforceProviderController();
                    break;
                case "Pipedrive":
                    controller = new PipedriveProviderController();
                    break;
                default:
                    break;
            }
            
            try
            {
                if (controller != null)
                {
                    return await controller.GetCrmMeetingsAsync(args);
                }
                else
                {
                    Debug.LogError("Unknown CRM provider.");
                    return null;
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("HandleCrmResponse exception: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches the shared files list with the user's token and mirrors it into the local
        /// database.
        /// </summary>
        public async Task<List<RemoteFile>> GetRemoteFilesListAsync()
        {
            string requestUrl = string.Format(REMOTE_FILES_LIST);

            using (var response = await m_HttpService.DoRequestAsync(new GetRequest(requestUrl, m_UserManager.ActiveUser.AccessToken)))
            {
                if (response.ErrorOccurred)
                {
                    Debug.LogError("GetRemoteFilesList error:" + response.Text);
                    return null;
                }

                try
                {
                    Debug.Log("Getting remote files for sharing.");
                    string responseText = response.Text;
                    var data = await Task.Run(() => JsonConvert.DeserializeObject<List<RemoteFile>>(responseText));
                    // The local cache is refreshed only for a non-empty list with a logged-in
                    // user, so an empty server reply leaves earlier cached rows in place. A "null"
                    // body makes Count throw, and the catch returns null.
                    if(data.Count > 0 && m_UserManager.ActiveUser != null)
                    {
                        await m_DbContext.RefreshRemoteFilesAsync(data, m_UserManager.ActiveUser.LoginDataId);
                    }

                    return data;
                }
                catch (Exception ex)
                {
                    Debug.LogError("GetRemoteFilesList exception: " + ex.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// OAuth password grant sent as form data with no bearer token, with userId as client_id.
        /// Returns null without logging on an HTTP error, but a malformed success body throws to
        /// the caller.
        /// </summary>
        public async Task<OAuthDataModel> GetOAuthDataAsync(string username, string password, string userId)
        {
            var contentData = new Dictionary<string, string>
            {
                { "username", username },
                { "password", password },
                { "grant_type", "password" },
                { "client_id", userId }
            };

            using (var response = await m_HttpService.DoRequestAsync(new FormRequest(TOKEN_ADDR, contentData, "")))
            {
                if (!response.ErrorOccurred)
                {
                    string responseText = response.Text;
                    return await Task.Run(() => JsonConvert.DeserializeObject<OAuthDataModel>(responseText));
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Refresh-token grant to the same token endpoint, with the same result rules as the
        /// password overload.
        /// </summary>
        public async Task<OAuthDataModel> GetOAuthDataAsync(string refreshToken, string userId)
        {
            var contentData = new Dictionary<string, string>
            {
                { "grant_type", "refresh_token" },
                { "client_id", userId },
                { "refresh_token", refreshToken },
            };

            using (var response = await m_HttpService.DoRequestAsync(new FormRequest(TOKEN_ADDR, contentData, "")))
            {

                if (!response.ErrorOccurred)
                {
                    string responseText = response.Text;
                    return await Task.Run(() => JsonConvert.DeserializeObject<OAuthDataModel>(responseText));
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns null on an HTTP error. A success body is parsed without a catch, so a parse
        /// failure throws to the caller.
        /// </summary>
        public async Task<UserInfoModel> GetAuthorizedUserInfoAsync(string accessToken)
        {
            using (var response = await m_HttpService.DoRequestAsync(new GetRequest(USERINFO_ADDR, accessToken)))
            {
                if (response.ErrorOccurred)
                {
                    return null;
                }
                else
                {
                    string responseText = response.Text;
                    return await Task.Run(() => JsonConvert.DeserializeObject<UserInfoModel>(responseText));
                }
            }
        }

        /// <summary>
        /// Success is reported without reading the body. On an error, a 400 body is parsed directly
        /// and any parse exception propagates. Other error bodies are parsed with a fallback result
        /// carrying the exception message.
        /// </summary>
        public async Task<ChangePasswordServerResponseModel> ChangePasswordAsync(ChangePasswordServerModel changePasswordModel, string accessToken)
        {
            var data = new Dictionary<string, string>
            {
                {"IdAccount", changePasswordModel.IdAccount.ToString()},
                {"OldPassword", changePasswordModel.OldPassword},
                {"Password", changePasswordModel.Password},
            };

            using (var response = await m_HttpService.DoRequestAsync(new FormRequest(CHANGE_PASSWORD, data, accessToken)))
            {
                if (response.ErrorOccurred)
                {
                    if (response.StatusCode == 400)
                    {
                        return JsonConvert.DeserializeObject<ChangePasswordServerResponseModel>(response.Text);
                    }

                    try
                    {
                        return JsonConvert.DeserializeObject<ChangePasswordServerResponseModel>(response.Text);
                    }
                    catch (Exception ex)
                    {
                        return new ChangePasswordServerResponseModel() { IsSuccess = false, Message = ex.Message };
                    }
                }

                return new ChangePasswordServerResponseModel() { IsSuccess = true };
            }
        }

        public string GetAvatarUrl(int loginId)
        {
            // The size argument is fixed at 480 for every avatar URL.
            return string.Format(GET_AVATAR, loginId, 480);
        }
    }
}
