/*
 * Serializable settings saved as AppSettings.json, with defaults set by field initializers; a
 * KeepUserID of -1 marks that no user is kept.
 */
using System.Collections.Generic;

namespace CalraTo.App.Models
{
	public class AppSettingsModel
	{
		public static string APP_SETTINGS_FILE_NAME = "AppSettings.json";

		public string CompanyID;

		public int AppVersion = 300;

		public int KeepUserID = -1;

		public int ThemeID = -1;

		public List<UserIdModel> Users;

		public DeviceDataModel Device { get; set; }

		public bool DebugEnabled { get; set; }

		public int MaxLoadedTextures = 100;
	}
}
