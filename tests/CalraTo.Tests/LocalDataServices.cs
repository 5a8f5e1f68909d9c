using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CalraTo.App;
using CalraTo.DownloadManagement;
using CalraTo.FileManagement.CalraToFiles.Controllers;
using CalraTo.FileManagement.CalraToFiles.Enums;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.Http;
using CalraTo.LocalizationManagement;
using CalraTo.MeetingsManagement;
using CalraTo.UserManagement;
using CalraTo.UserManagement.Models;
using CalraTo.Viewer.Managers;
using CalraTo.Viewer.Presentation.Behaviours;
using CalraToServer;
using DependencyInjectionFramework;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CalraTo.Tests
{
    // The app as the player starts it (README, "The start": the scenes of stubs/UnityPlayer/CalraTo.scenes and the roots given),
    // on a fresh persistent data folder per test, with the server stand-in when the class asks for it, on one loopback port
    // for the whole run (the code reads CALRATO_SERVER_URL once).
    public abstract class LocalDataServices : IDisposable
    {
        protected const string Grid = "CurrentFolderView/m_FilesGridContent/", Slides = "PresentationBehaviour/m_SlideParent/";
        static string s_Server;
        protected readonly string m_Folder = Path.Combine(Path.GetTempPath(), "calrato-data-" + Guid.NewGuid().ToString("N"));
        protected ServerHost m_Server;

        /// <summary>
        /// Runs once when the test assembly loads, before any test. The address is therefore in the
        /// variable before the code first reads it. The port is only reserved by number; the server
        /// binds it later.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void SetServerAddress()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            s_Server = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
            listener.Stop();
            Environment.SetEnvironmentVariable("CALRATO_SERVER_URL", s_Server);
        }

        protected LocalDataServices(bool server = false)
        {
            // Every test gets its own data folder before anything boots.
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", m_Folder);
            if (server) StartServer();
        }

        public virtual void Dispose()
        {
            // Stop is in try, so the server stop, the variable reset and the folder delete still
            // happen when its asserts fail.
            try { Stop(); }
            finally
            {
                if (m_Server != null) StopServer();
                Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
                // Deleted last, after the app and the server have let go of their files.
                if (Directory.Exists(m_Folder)) Directory.Delete(m_Folder, true);
            }
        }

        // Off the main thread: the server's own awaits must not queue behind the player loop.
        protected void StartServer() => m_Server = Task.Run(() => ServerHost.StartAsync(s_Server, ServerHost.DefaultDataFolder)).Result;

        /// <summary>
        /// Waited for off the main thread like the start. Set to null so Dispose does not stop the
        /// server twice.
        /// </summary>
        protected void StopServer() { Task.Run(() => m_Server.DisposeAsync().AsTask()).Wait(); m_Server = null; }

        protected static T Get<T>() => DependencyInjectionService.GetService<T>();

        // Boots the player on the test's thread (the services' awaits resume in its frames) as a new player process does: the
        // app's scenes, the given roots and arguments; no services, singletons, data-binding store or AR surfaces left from before.
        protected static void Boot(params string[] args)
        {
            // Every type with a closed Singleton<> base gets its static isQuit set to false and
            // its instance cleared. Otherwise the quit flag and instance of the last test would
            // carry over. Open generic bases are skipped because their fields cannot be set.
            // GetField returns null, and SetValue then throws, if a base lacks either field.
            DependencyInjectionService.DestroyAllServices();
            foreach (var type in typeof(CalraToApp).Assembly.GetTypes())
                for (var t = type.BaseType; t != null; t = t.BaseType)
                    if (t.IsGenericType && !t.ContainsGenericParameters && t.GetGenericTypeDefinition().Name == "Singleton`1")
                        foreach (var name in new[] { "isQuit", "instance" })
                            t.GetField(name, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, name == "isQuit" ? (object)false : null);
            DataBindingSingleton.InstanceManager = null;
            UnityEngine.XR.ARFoundation.ARDevice.Clear();
            UnityPlayerLoop.Boot(typeof(CalraToApp).Assembly, new[] { "@stubs/UnityPlayer/CalraTo.scenes" }.Concat(args).ToArray());
            // Only when CalraToApp was among the roots. It waits up to 10 s for the texts and the
            // settings.
            if (CalraToApp.Instance)
                Assert.True(Until(() => Get<ILocalizationController>()?.IsInitialized() == true && CalraToApp.AppSettings != null, 10));
        }

        // CalraToApp and the given roots and arguments.
        protected static void Start(params string[] args) => Boot(new[] { "CalraToApp" }.Concat(args).ToArray());

        // Signs in through the login view (README: "Sign in").
        protected static void SignIn(string user = "anna@calrato.example", string password = "Anna-2026", bool keepMe = false)
        {
            UnityPlayerLoop.TypeText("LoginView/m_UsernameInput", user);
            UnityPlayerLoop.TypeText("LoginView/m_PasswordInput", password);
            if (keepMe) UnityPlayerLoop.Click("LoginView/m_KeepMe");
            UnityPlayerLoop.Click("LoginView/m_LoginButton");
        }

        // Signs in through the user manager.
        protected static LoginResponseArgs Login(string user = "anna@calrato.example", string password = "Anna-2026", bool keepMe = false) =>
            Wait(Get<IUserManager>().LoginUserAsync(user, password, keepMe));

        // Started (CalraToApp alone) and signed in through the user manager.
        protected static void SignedIn(bool keepMe = false)
        {
            Start();
            Assert.True(Login(keepMe: keepMe).SuccesfullyLoggedIn);
        }

        // Started with the login view (and the arguments given), signed in there, a meeting started (the program's own way to
        // the files screen) once the store is there.
        protected static void OnFilesScreen(params string[] args)
        {
            Start(new[] { "LoginView" }.Concat(args).ToArray());
            SignIn();
            // The root folder must be there before StartMeeting.
            Assert.True(Until(() => Find("UserMenuView") != null && Get<ICalraToFileManager>().RootFolder != null));
            Get<IMeetingsController>().StartMeeting();
            Assert.True(Until(() => Find(Grid + "Price List.pdf") != null));
        }

        // The app's start-up is over once it has taken the server's newer texts (its last request at start, made when online).
        internal static void WaitForTheServersTexts(ServerHost server)
        {
            // The English value of the server's languageVersion row is the one the app holds once
            // it has taken the server's texts. When offline, the wait ends at once.
            var version = server.State.Localizations.First(x => (string)x["RowKey"] == "languageVersion")["English"].ToString();
            Assert.True(Until(() => !Get<IHttpService>().IsOnline || Get<ILocalizationController>().GetLocalizationText("languageVersion") == version, 10));
        }

        // Quits as the app does once a store sync under way is over (its work would go on in the next test's frames): downloads
        // and sync timer stopped (a finished download moved in place), then CalraToApp's OnDestroy (settings saved, services disposed).
        internal static void Stop()
        {
            // No app: only the player is shut down.
            if (!CalraToApp.Instance) { UnityPlayerLoop.Shutdown(); return; }
            // Not asserted. After 10 s the stop goes on whether or not the sync is over.
            Until(() => Get<IUserManager>()?.ActiveUser == null || Get<ICalraToFileManager>()?.IsSyncing() != true, 10);
            var stopped = CalraToApp.Instance.StopAppActivity();
            Assert.True(Until(() => stopped.IsCompleted, 10));
            // Frames for the stopped work's continuations to run before the shutdown.
            UnityPlayerLoop.RunFrames(20);
            bool done = false;
            // Subscribed before Shutdown so the event cannot be missed.
            CalraToApp.Instance.OnDestroyCompleted += () => done = true;
            UnityPlayerLoop.Shutdown();
            Assert.True(Until(() => done, 10));
        }

        // The player ends: CalraToApp has quit and finished its OnDestroy (its start-up done first: the next start reads the texts it saved).
        protected void Quits(Action quit)
        {
            WaitForTheServersTexts(m_Server);
            bool done = false;
            CalraToApp.Instance.OnDestroyCompleted += () => done = true;
            quit();
            Assert.True(Until(() => done, 10f));
            // The quit went through the player's own quit request.
            Assert.True(UnityPlayerLoop.QuitRequested);
        }

        // The app in the background for the given minutes and back: the pause time its owner noted is moved back rather than waited for.
        protected static DateTimeOffset PausedFor(object owner, int minutes)
        {
            UnityPlayerLoop.Pause(true);
            // The private pause time is moved back before resuming, so the resume sees that much
            // time gone. Paused at 10:00 with 30 minutes gives 09:30.
            var pausedAt = owner.GetType().GetField("m_PausedTime", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            var paused = ((DateTimeOffset)pausedAt.GetValue(owner)).AddMinutes(-minutes);
            pausedAt.SetValue(owner, paused);
            UnityPlayerLoop.Pause(false);
            return paused;
        }

        // A meeting uploaded to the server with the file of that id among its presentations.
        protected static bool Shows(System.Text.Json.Nodes.JsonObject meeting, int id) =>
            (meeting["PresentationMeetings"] as System.Text.Json.Nodes.JsonArray)?.Any(x => (int)x["IdContentMetadata"] == id) == true;

        protected static T Wait<T>(Task<T> task)
        {
            // GetResult rethrows the task's own exception, not an AggregateException. This lets
            // callers assert the exception's type.
            Assert.True(Until(() => task.IsCompleted));
            return task.GetAwaiter().GetResult();
        }

        protected static void Wait(Task task)
        {
            Assert.True(Until(() => task.IsCompleted));
            task.GetAwaiter().GetResult();
        }

        protected static bool Until(Func<bool> condition, float seconds = 20) => UnityPlayerLoop.RunUntil(condition, seconds);

        protected static GameObject Find(string path) => UnityPlayerLoop.Find(path);

        // The scene is loaded and its views have started.
        protected static void Opened(string view)
        {
            Assert.True(Until(() => Find(view) != null));
            // Two frames for the views' Start to run.
            UnityPlayerLoop.RunFrames(2);
        }

        protected static bool Active(string path) => Find(path)?.activeInHierarchy == true;

        // The text shown (a label or an input field's).
        protected static string Text(string path) => Find(path)?.GetComponent<Text>()?.text ?? Find(path)?.GetComponent<InputField>()?.text ?? "";

        // Clicks and waits for what the click brings (and for the views to take it).
        protected static void Click(string path, Func<bool> then = null)
        {
            // The path is the message when the click or its wait fails.
            Assert.True(UnityPlayerLoop.Click(path), path);
            if (then != null) Assert.True(Until(then), path);
            UnityPlayerLoop.RunFrames(3);
        }

        // The log lines of the type written while the action runs.
        protected static List<string> Logged(Action action, LogType type = LogType.Log)
        {
            var lines = new List<string>();
            // Only messages of the given type are kept. The handler is removed even when the
            // action throws.
            Application.LogCallback log = (text, stack, t) => { if (t == type) lines.Add(text); };
            Application.logMessageReceived += log;
            try { action(); }
            finally { Application.logMessageReceived -= log; }
            return lines;
        }

        // The desktop opener (stubs/OsOpen) on the path; the file where it notes what it opens.
        protected static string OsOpener()
        {
            string opened = Path.Combine(Application.persistentDataPath, "opened.txt");
            Environment.SetEnvironmentVariable("CALRATO_OPENED", opened);
            // Put first on PATH, so this opener is found before any other.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Application.dataPath, "..", "..", "..", "stubs", "OsOpen") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            return opened;
        }

        // The opener has noted that many targets.
        protected static bool OpenerNoted(string opened, int count = 1) => File.Exists(opened) && File.ReadAllLines(opened).Length == count;

        // A file shown in the OS app while the app waits in the background (the player's pause and resume) is recorded.
        protected static void ShowInTheOsApp(string name)
        {
            // The opener notes into the data folder of the test.
            string opened = OsOpener();
            Assert.True(Until(() => Get<ICalraToFileManager>().RootFolder != null));
            Get<ICalraToFileManager>().Open(StoreFile(name));
            Assert.True(Until(() => System.IO.File.Exists(opened)));
            // Paused and resumed once the opener has noted the file, as on return from the OS app.
            UnityPlayerLoop.Pause(true);
            UnityPlayerLoop.Pause(false);
        }

        /// <summary>
        /// Single throws when no file of that name, or more than one, is in the store.
        /// </summary>
        protected static CalraToFileController StoreFile(string name) => (CalraToFileController)Get<ICalraToFileManager>()
            .GetAllFilesUnderFolder(Get<ICalraToFileManager>().RootFolder).Single(x => x.Model.Name == name);

        // Every file of the store is downloaded (but those left on demand, unless all are asked for).
        protected static bool AllDownloaded(bool onDemand = true) => Get<ICalraToFileManager>().GetAllFilesUnderFolder(Get<ICalraToFileManager>().RootFolder)
            .All(x => x.Model.FileState.Value == FileStates.COMPLETED || onDemand && x.Model.OnDemand);

        // The store is synced and all its files downloaded.
        protected static void WaitForDownloads() =>
            Assert.True(Until(() => Get<ICalraToFileManager>().RootFolder != null && !Get<IDownloadManager>().IsDownloading && AllDownloaded(false), 30));

        protected static string Local(string key) => Get<ILocalizationController>().GetLocalizationText(key);

        protected static SlideManager SlideManager => Singleton<PresentationControlsBehaviour>.Instance.SlideManager;

        // The viewer shows the first slide of the presentation just run, its next prepared.
        protected static void FirstSlide()
        {
            // The slide is ready when slide 1 is shown, slide 2 is prepared and the loading
            // overlay is hidden.
            Assert.True(Until(() => Find("PresentationBehaviour") != null && SlideManager?.ActualSlideID == 1 && SlideManager.GetIsSlidePrepared(2)
                && !Find("PresentationBehaviour/m_LoadingManager/m_UI").activeSelf, 30));
            UnityPlayerLoop.RunFrames(5);
        }

        // Goes slide by slide with the arrow keys, each slide prepared.
        protected static void GoTo(int slide)
        {
            // One key press per step. Each step waits up to 10 s for the slide id to change and
            // the new slide to be prepared.
            while (SlideManager.ActualSlideID != slide)
            {
                int from = SlideManager.ActualSlideID;
                UnityPlayerLoop.Key(from < slide ? KeyCode.RightArrow : KeyCode.LeftArrow);
                Assert.True(Until(() => SlideManager.ActualSlideID != from && SlideManager.GetIsSlidePrepared(SlideManager.ActualSlideID), 10));
            }
            UnityPlayerLoop.RunFrames(5);
        }
    }
}
