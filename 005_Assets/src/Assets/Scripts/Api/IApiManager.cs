/*
 * Defines the backend calls the app makes. These cover asset bundle versions and URLs, OAuth
 * tokens and user info, meetings, file stores with thumbnails and backgrounds, device
 * registration, localization data, bug reports, pings and password changes. Most members return
 * tasks. The URL builders return plain strings, so callers can use them without awaiting. Several
 * calls take an access token as an explicit argument.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using CalraTo.FileManagement.CalraToFiles.Models;
using CalraTo.UserManagement.Models;
using CalraTo.FileManagement.CalraToFiles.Dto;
using CalraTo.FileManagement.CalraToFiles.Enums;
using CalraTo.DeviceManagement.Models;
using CalraTo.MeetingsManagement.Models;
using CalraTo.Utils;
using CalraTo.ShareFilesManagement.Models;
using CalraTo.BugReportManagement.Models;
using CalraTo.Http;
using CalraTo.FileManagement.CalraToFiles;
using ICSharpCode.SharpZipLib.Zip;
using CalraTo.Exceptions;


namespace CalraTo.Api
{	
	/// <summary>
	/// Generic wrapper with a single property named value, for JSON bodies whose payload sits under
	/// a value key; Newtonsoft.Json binds the property to that key when deserializing.
	/// </summary>
	public class oDataResult<T>
	{
		public T value { get; set; }
	}

    public interface IApiManager : DependencyInjectionFramework.IInjectable
    {
		Task<List<AssetBundleInfoModel>> GetAllAssetsBundleVersionAsync (bool release, string platformName, string accessToken);
		string GetAssetBundleUrl (string assetUrl);		
		Task<UserInfoModel> GetAuthorizedUserInfoAsync(string accessToken);
        string GetFileUrl(int id, int version, int quality);
		/// <summary>
		/// Two overloads return OAuth data for a user id: one takes a username and password, the
		/// other a refresh token.
		/// </summary>
		Task<OAuthDataModel> GetOAuthDataAsync (string username, string password, string userId);
		Task<OAuthDataModel> GetOAuthDataAsync (string refreshToken, string userId);
		string GetAvatarUrl (int loginId);

		Task<List<Meeting>> GetMeetingListAsync (bool planned, int idOwner, int top, int skip);
		Task AddMeetingAsync (Meeting meeting);
		Task<FileSystemDto> GetStoreAsync (Storages store, int userId, string accessToken);
	    string GetThumbnailUrl(int thumbnailSize, int store, string storePath, int type);
		string GetDirectoryBackgroundUrl (int thumbnailSize, int store, string storePath, int type);
        Task UpdateMeetingAsync(Meeting meeting);
        Task<List<RemoteFile>> GetRemoteFilesListAsync();
		Task<int> RegisterDeviceAsync(Device device);
        Task<string> DownloadLanguageFileFromGoogleDrive(string id);
        Task SendBugReportAsync(BugReportInformation bugReport, string bugReportFilePath);
        Task PingToServer();
        Task<int> GetLocalizationServerVersionAsync();
        Task<string> GetLocalizationsJsonAsync();
        Task<Assets.Scripts.UserManagement.Models.ChangePasswordServerResponseModel> ChangePasswordAsync(Assets.Scripts.UserManagement.Models.ChangePasswordServerModel changePasswordModel, string accessToken);
	}
}
