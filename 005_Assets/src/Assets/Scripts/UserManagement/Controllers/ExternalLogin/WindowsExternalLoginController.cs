/*
 * Performs external login on Windows by launching a helper executable from the data folder,
 * passing it the user id, provider and a root folder on its command line. While the helper runs, a
 * fullscreen game switches to a smaller windowed resolution and is restored afterwards. Once the
 * process exits, the result is read from a JSON file in the root folder's Temp directory and
 * deleted. It is then forwarded to LoginComplete or LoginFailed according to its status. A missing
 * helper is only logged and raises no event.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CalraTo.UserManagement.Enums;
using CalraTo.UserManagement.Models.ExternalLogin;
using Debug = UnityEngine.Debug;
using Resolution = UnityEngine.Resolution;

namespace CalraTo.UserManagement.Controllers.ExternalLogin
{
    public class WindowsExternalLoginController : BaseExternalLoginController
    {
	    #region Dll import

	    [DllImport("user32.dll")]
	    private static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);

	    [DllImport("user32.dll")]
	    private static extern IntPtr GetActiveWindow();

	    #endregion

		#region Formating

		private const string EXTERNAL_FOLDER_NAME = "ExternalAppLogin";
	    private const string EXTERNAL_APP_NAME = "ExternalProviderLogin.exe";
	    private const string EXTERNAL_LOGIN_FILE_NAME = "externalLogin.json";

		#endregion

		#region Private variables

		private string m_RootFolderPath { get; }

        private string m_ExternalAppPath { get; }

		#endregion

		#region Constructor

		/// <summary>
		/// The helper receives rootFolderPath through -f, and the result file is looked for under
		/// the same folder, so both sides depend on this one value.
		/// </summary>
		public WindowsExternalLoginController(ProviderTypes provider, string rootFolderPath) : base(provider)
        {
            m_RootFolderPath = rootFolderPath;
            m_ExternalAppPath = Path.Combine(UnityEngine.Application.dataPath, EXTERNAL_FOLDER_NAME, EXTERNAL_APP_NAME);
        }

		#endregion

		#region Validation

		public override bool IsForPlatform(UnityEngine.RuntimePlatform platform)
        {
            return platform == UnityEngine.RuntimePlatform.WindowsEditor || platform == UnityEngine.RuntimePlatform.WindowsPlayer;
		}

		#endregion

		#region Public Func

		public override async void Login(string userId)
        {
            string server = "RELEASE";
            // Quotes keep a root folder path that contains spaces as a single argument.
            string arguments = $"-c {userId} -s {server} -r 1 -p {Provider.ToString().ToLower()} -f {$"\"{m_RootFolderPath}\""}";

            if (File.Exists(m_ExternalAppPath))
            {
                await RunExternalAppAsync(m_ExternalAppPath, HandleExternalLoginData, arguments);
            }
            else
            {
                ExternalLoginNotExist();
            }
        }

		#endregion

		#region Private methods

		/// <summary>
		/// Runs the whole launch, wait and restore sequence. The callback runs only after the
		/// helper has exited.
		/// </summary>
		private async Task RunExternalAppAsync(string path, Action callback = null, string arguments = "")
        {
	        try
	        {
		        var hwnd = GetActiveWindow();

		        var proc = new Process();
		        proc.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
		        proc.StartInfo.CreateNoWindow = false;
		        proc.StartInfo.UseShellExecute = false;
		        proc.StartInfo.FileName = path;

		        if (!string.IsNullOrEmpty(arguments))
		        {
			        proc.StartInfo.Arguments = arguments;
		        }

		        proc.EnableRaisingEvents = true;

		        var fullscreen = UnityEngine.Screen.fullScreen;
		        var resolution = new UnityEngine.Vector2Int(UnityEngine.Screen.width, UnityEngine.Screen.height);
		        if (fullscreen)
		        {
			        // Picks the widest supported resolution that is narrower than the current one
			        // and at most 1600 wide, using height to break ties. For example, at 1920x1080
			        // with 1600x900 and 1280x720 available, it picks 1600x900. If none qualify, it
			        // keeps the current size.
			        var testResolution = UnityEngine.Screen.resolutions.ToList().Where(r => r.width < resolution.x && r.width <= 1600).OrderByDescending(x => x.width).ThenByDescending(x => x.height).DefaultIfEmpty(new Resolution { width = resolution.x, height = resolution.y }).First();

			        UnityEngine.Screen.SetResolution(testResolution.width, testResolution.height, false);
		        }

		        // Waits 100 ms on a pool thread before the process starts, without blocking the
		        // calling thread.
		        await Task.Run(() => System.Threading.Thread.Sleep(100));

		        proc.Start();

		        // 3 is the Win32 SW_SHOWMAXIMIZED command.
		        ShowWindow(proc.MainWindowHandle, 0x03);

		        // Blocks the calling thread until the helper exits. Only after that is the
		        // resolution restored and the callback run.
		        proc.WaitForExit();

		        if (fullscreen)
		        {
			        UnityEngine.Screen.SetResolution(resolution.x, resolution.y, fullscreen);
		        }

		        callback?.Invoke();
	        }
	        catch (Exception e)
	        {
		        Debug.LogError(e.Message);
		        LoginFailed(e.Message);
	        }
        }

        /// <summary>
        /// An empty file returns with no event and is left on disk. A file whose status is neither
        /// SUCCESS nor FAILED is deleted but also raises no event.
        /// </summary>
        private void HandleExternalLoginData()
        {
            string filePath = Path.Combine(Path.Combine(m_RootFolderPath, "Temp"), EXTERNAL_LOGIN_FILE_NAME);

            if (!File.Exists(filePath))
            {
                LoginFailed("External login data not exists (" + filePath + ")");
                return;
            }

            string json = "";

            using (var reader = new StreamReader(filePath))
            {
                json = reader.ReadToEnd();
            }

            if (string.IsNullOrEmpty(json))
            {
                return;
            }
            
            var loginData = JsonConvert.DeserializeObject<ExternalLoginDataModel>(json);

            File.Delete(filePath);

            if (loginData.LoginStatus == Enums.ExternalLoginStatus.SUCCESS)
            {
                LoginComplete(loginData);
            }
            else if (loginData.LoginStatus == Enums.ExternalLoginStatus.FAILED)
            {
                LoginFailed(loginData.Reason);
            }
        }

        /// <summary>
        /// Only logs, so subscribers to the login events are not notified.
        /// </summary>
        private void ExternalLoginNotExist()
        {
            UnityEngine.Debug.LogErrorFormat($"{Provider.ToString().ToUpper()}: External login not exist");
        }
		#endregion
	}
}
