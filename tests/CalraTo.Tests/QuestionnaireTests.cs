using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalraTo.App;
using CalraTo.DownloadManagement;
using CalraTo.FileManagement.CalraToFiles.Enums;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.LocalizationManagement;
using CalraTo.MeetingsManagement;
using CalraTo.MeetingsManagement.Models;
using CalraTo.Shared;
using CalraTo.UserManagement;
using CalraTo.Viewer.Managers;
using CalraTo.Viewer.Presentation;
using CalraTo.Viewer.Presentation.UserInput.Questionnaires;
using CalraTo.Viewer.Presentation.Behaviours;
using CalraToServer;
using DependencyInjectionFramework;
using SuperPowerXML.Model;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CalraTo.Tests
{
    // Questionnaires, data binding and PlayMaker actions on the shipped "Visitor Survey.pptx" run in the viewer from the files
    // screen (the viewer tests' scenes, with the validation results window), signed in against the server stand-in.
    [Collection("PlayerLoop")]
    public class QuestionnaireTests : IDisposable
    {
        static readonly KeyValuePair<string, string[]>[] s_Scenes =
        {
            new KeyValuePair<string, string[]>("LoginScreen", new[] { "LoginView" }),
            new KeyValuePair<string, string[]>("HomeScreen", new[] { "UserMenuView" }),
            new KeyValuePair<string, string[]>("FilesScreen", new[] { "CurrentFolderView", "StatusBarView", "RenroRix" }),
            new KeyValuePair<string, string[]>("PresentationViewer", new[] { "ScreenFader", "FadeOutOnEnabled", "PresentationBehaviour", "PresentationInputSystem", "ToolBoxManager", "SlideAssetPoolingSystem", "PresentationConvertorView", "CalraTo.Viewer.Presentation.UserInput.Questionnaires.ValidationResultsWindow" }),
        };
        static readonly Dictionary<string, string[]> s_With = new Dictionary<string, string[]>
        {
            ["CurrentFolderView/m_FileGridPrefab"] = new[] { "CalraToFileView" },
            ["CurrentFolderView/m_FileRowPrefab"] = new[] { "CalraToFileView" },
            ["CurrentFolderView/m_UpToParentGridPrefab"] = new[] { "Button", "UpToParentView" },
            ["CurrentFolderView/m_UpToParentRowPrefab"] = new[] { "Button", "UpToParentView" },
            ["CurrentFolderView/m_FilesGridContent"] = new[] { "ContentSizeFitter" },
            ["CurrentFolderView/m_FilesRowContent"] = new[] { "ContentSizeFitter" },
            ["StatusBarView/m_SearchView/m_FilePrefab"] = new[] { "CalraToFileView" },
            ["StatusBarView/m_SearchView/m_RowLayoutFilePrefab"] = new[] { "CalraToFileView" },
            ["StatusBarView/m_SyncInfoObject"] = new[] { "CalraToSyncInfoView" },
            ["PresentationBehaviour/m_SlideCanvas"] = new[] { "CanvasScaler" },
            ["PresentationBehaviour/m_SlidePrefab"] = new[] { "Slide" },
            ["PresentationBehaviour/m_UIManager/m_ThumbnailsView/m_ThumbnailPrefab"] = new[] { "SlideThumbnailView", "RawImage" },
            ["SlideAssetPoolingSystem/m_ObjectPrefab"] = new[] { "RawImage", "InputToolBox", "BoxCollider" },
            ["PresentationInputSystem/m_GestureManager"] = new[] { "SwipeGestureRecognize" },
            ["ValidationResultsWindow/ValidationResultListItemPrefab"] = new[] { "ValidationResultListItem" },
        };
        static readonly string[] s_Set =
        {
            "CurrentFolderView.m_BtnEndMeeting=StatusBarView/m_BtnEndMeeting",
            "CurrentFolderView/m_EndMeetingDialog.m_IsActive=0",
            "PresentationConvertorView/m_UI.m_IsActive=0",
            "SlideAssetPoolingSystem/m_ObjectPrefab.DefaultToolBox=",
            "PresentationInputSystem/m_GestureManager.m_GestureRecognizers=PresentationInputSystem/m_GestureManager",
            "PresentationInputSystem/m_GestureManager.m_DeadZone=5",
            "ValidationResultsWindow.m_IsActive=0",
        };
        const string Slide2 = "PresentationBehaviour/m_SlideParent/slide2/";

        readonly string m_Folder = Path.Combine(Path.GetTempPath(), "calrato-questionnaire-" + Guid.NewGuid().ToString("N"));
        readonly ServerHost m_Server;

        public QuestionnaireTests()
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", m_Folder);
            m_Server = Task.Run(() => ServerHost.StartAsync(Environment.GetEnvironmentVariable("CALRATO_SERVER_URL"), ServerHost.DefaultDataFolder)).Result;
        }

        public void Dispose()
        {
            bool done = false;
            if (CalraToApp.Instance)
            {
                var stopped = CalraToApp.Instance.StopAppActivity();
                UnityPlayerLoop.RunUntil(() => stopped.IsCompleted, 10f);
                CalraToApp.Instance.OnDestroyCompleted += () => done = true;
            }
            UnityPlayerLoop.Shutdown();
            UnityPlayerLoop.RunUntil(() => done, 10f);
            ViewerTests.ResetSingletons();
            Task.Run(() => m_Server.DisposeAsync().AsTask()).Wait();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
            Directory.Delete(m_Folder, true);
        }

        static T Service<T>() => DependencyInjectionService.GetService<T>();
        static GameObject Find(string path) => UnityPlayerLoop.Find(path);
        static SlideManager SlideManager => Singleton<PresentationControlsBehaviour>.Instance.SlideManager;
        static object Bound(string key) => ViewerData.DataBindingManager.GetValue(key);

        // Signs in, waits for the store, (starts a meeting,) runs the survey from the file manager and goes to its questionnaire slide.
        static void Open(bool meeting = false)
        {
            DependencyInjectionService.DestroyAllServices();
            DataBindingSingleton.InstanceManager = null; // a new app process: no store until the viewer makes one
            UnityPlayerLoop.Boot(typeof(CalraToApp).Assembly, new[] { "CalraToApp", "RenroRix" }, s_Scenes, s_With, s_Set);
            Assert.True(UnityPlayerLoop.RunUntil(() => Service<ILocalizationController>()?.IsInitialized() == true, 10f));
            var login = Service<IUserManager>().LoginUserAsync("anna@calrato.example", "Anna-2026", false);
            Assert.True(UnityPlayerLoop.RunUntil(() => login.IsCompleted, 20f));
            var files = Service<ICalraToFileManager>();
            Assert.True(UnityPlayerLoop.RunUntil(() => files.RootFolder != null && !Service<IDownloadManager>().IsDownloading
                && files.GetAllFilesUnderFolder(files.RootFolder).All(x => x.Model.FileState.Value == FileStates.COMPLETED), 30f));
            if (meeting)
            {
                Service<IMeetingsController>().StartMeeting();
                Assert.True(UnityPlayerLoop.RunUntil(() => Find("CurrentFolderView/m_FilesGridContent/Sales") != null, 10f));
            }
            Run();
        }

        static void Run()
        {
            var files = Service<ICalraToFileManager>();
            files.Open(files.GetAllFilesUnderFolder(files.RootFolder).Single(x => x.Model.Name == "Visitor Survey.pptx"));
            Assert.True(UnityPlayerLoop.RunUntil(() => Find("PresentationBehaviour") != null && SlideManager?.ActualSlideID == 1
                && !Find("PresentationBehaviour/m_LoadingManager/m_UI").activeSelf, 20f));
            GoTo(2);
        }

        static void Click(string path)
        {
            Assert.True(UnityPlayerLoop.Click(path));
            UnityPlayerLoop.RunFrames(3);
        }

        static void Type(string field, string text) => Assert.True(UnityPlayerLoop.TypeText(Slide2 + field + "/QuestionnaireInputField(Clone)", text));

        static void Fill(string name, string email)
        {
            Type("Name", name);
            Type("Email", email);
            Click(Slide2 + "Terms");
        }

        static void GoTo(int slide)
        {
            while (SlideManager.ActualSlideID != slide)
            {
                int from = SlideManager.ActualSlideID;
                UnityPlayerLoop.Key(from < slide ? KeyCode.RightArrow : KeyCode.LeftArrow);
                Assert.True(UnityPlayerLoop.RunUntil(() => SlideManager.ActualSlideID != from, 10f));
            }
            UnityPlayerLoop.RunFrames(5);
        }

        static bool Shown(string shape) => Find(Slide2 + shape).activeInHierarchy;

        static PresentationMeeting Meeting => Service<IMeetingStatisticsController>().ActivePresentationMeeting;

        static void Leave()
        {
            Click("PresentationBehaviour/m_UIManager/m_CloseButton");
            Assert.True(UnityPlayerLoop.RunUntil(() => Find("PresentationBehaviour") == null && Find("CurrentFolderView/m_FilesGridContent/Sales") != null, 10f));
        }

        [Fact]
        public void FieldsStoreTheirValuesUnderTheirKeys()
        {
            Open();
            Assert.Equal("Your name", Find(Slide2 + "Name/QuestionnaireInputField(Clone)/Text Area/Placeholder").GetComponent<TMPro.TMP_Text>().text);
            Type("Name", "Anna Nováková");
            Click(Slide2 + "Newsletter");
            Click(Slide2 + "Interest[RADIO]Wind");
            Click(Slide2 + "Interest[RADIO]Solar");
            Assert.True(UnityPlayerLoop.Drag(Slide2 + "RatingBar", 150, 0)); // from its middle to three quarters
            UnityPlayerLoop.RunFrames(10);

            Assert.Equal(2, SlideManager.ActualSlideID);
            Assert.Equal("Anna Nováková", Bound("name"));
            Assert.Equal(true, Bound("newsletter"));
            Assert.True(Find(Slide2 + "Newsletter").GetComponent<RawImage>().enabled);
            Assert.Equal("Solar", Bound("interest"));
            Assert.False(Find(Slide2 + "Interest[RADIO]Wind").GetComponent<RawImage>().enabled);
            Assert.Equal(8f, Bound("rating"));
        }

        [Fact]
        public void InvalidFieldsAreShownAndStopSending()
        {
            Open();
            Assert.False(Shown("NameRequired") || Shown("EmailInvalid") || Shown("TermsNotAccepted"));
            Type("Email", "anna-at-example");
            Click(Slide2 + "Send");
            UnityPlayerLoop.RunFrames(5);

            Assert.True(Shown("NameRequired") && Shown("EmailInvalid") && Shown("TermsNotAccepted"));
            Assert.Equal(new[] { "Please enter your name.", "Please enter a valid e-mail address.", "Please accept the terms." },
                Find("ValidationResultsWindow/ListTransform").transform.Cast<Transform>().Select(x => x.GetComponentInChildren<Text>().text));
            Assert.Null(Meeting.DictionaryData);

            Type("Email", "anna@example.com");
            Assert.False(Shown("EmailInvalid"));
        }

        [Fact]
        public void ContinuingWithoutQuestionnaireDataSendsWhatWasEntered()
        {
            Open();
            Type("Email", "anna-at-example");
            Click(Slide2 + "Send");
            Assert.Null(Meeting.DictionaryData);

            Assert.True(UnityPlayerLoop.Send("ValidationResultsWindow", "ContinueWithouthQuestionnaireData"));
            Assert.Equal("anna-at-example", Meeting.DictionaryData["email"]);
            Assert.Equal("False", Meeting.DictionaryData["terms"]);
            Assert.False(SlideManager.Questionnaire.IgnoreValidation);
        }

        [Fact]
        public void SentFormGoesIntoThePresentationMeetingAndToTheServerWithTheMeeting()
        {
            Open(meeting: true);
            Fill("Anna Nováková", "anna@example.com");
            Click(Slide2 + "Interest[RADIO]Wind");
            Click(Slide2 + "Send");
            Assert.Equal("Anna Nováková", Meeting.DictionaryData["name"]);
            Assert.Equal("Wind", Meeting.DictionaryData["interest"]);
            Assert.False(Find("ValidationResultsWindow").activeSelf);

            Leave();
            var closing = Service<IMeetingsController>().CloseMeeting("Trade fair", null, null, null);
            Assert.True(UnityPlayerLoop.RunUntil(() => closing.IsCompleted, 20f));
            Service<CalraTo.SceneManagement.ISceneManager>().LoadSceneAsync("HomeScreen"); // as the end-meeting form does
            Assert.True(UnityPlayerLoop.RunUntil(() => Find("CurrentFolderView") == null, 10f));
            var uploaded = m_Server.State.Meetings.Single(x => (string)x["Title"] == "Trade fair")["PresentationMeetings"][0];
            Assert.Equal(130, (int)uploaded["IdContentMetadata"]);
            Assert.Equal("anna@example.com", (string)uploaded["DictionaryData"]["email"]);
            Assert.Equal("True", (string)uploaded["DictionaryData"]["terms"]);
        }

        [Fact]
        public void AnswersEnteredEarlierInThisMeetingComeBack()
        {
            Open();
            Fill("Anna Nováková", "anna@example.com");
            Click(Slide2 + "Newsletter");
            GoTo(4);
            Assert.False(SlideManager.GetIsSlidePrepared(2));
            GoTo(2);
            Assert.Equal("Anna Nováková", Find(Slide2 + "Name/QuestionnaireInputField(Clone)").GetComponent<TMPro.TMP_InputField>().text);

            Leave();
            Run();
            Assert.Equal("anna@example.com", Find(Slide2 + "Email/QuestionnaireInputField(Clone)").GetComponent<TMPro.TMP_InputField>().text);
            Assert.True(Find(Slide2 + "Newsletter").GetComponent<RawImage>().enabled);
            Assert.Equal(true, Bound("terms"));
        }

        [Fact]
        public void ResetClearsTheAnswers()
        {
            Open();
            Fill("Anna Nováková", "anna@example.com");
            Click(Slide2 + "Interest[RADIO]Solar");
            Click(Slide2 + "RatingBar");
            Assert.True(UnityPlayerLoop.Send("PresentationBehaviour", "ResetQuestionnaire"));
            UnityPlayerLoop.RunFrames(3);

            Assert.Equal("", Find(Slide2 + "Name/QuestionnaireInputField(Clone)").GetComponent<TMPro.TMP_InputField>().text);
            Assert.Null(Bound("interest"));
            Assert.False(Find(Slide2 + "Interest[RADIO]Solar").GetComponent<RawImage>().enabled);
            Assert.Equal(false, Bound("terms"));
            Assert.Equal(0f, Bound("rating"));
        }

        [Fact]
        public void DataBoundUrlIsBuiltFromTheStore()
        {
            Open();
            Fill("Anna Nováková", "anna@example.com");
            Click(Slide2 + "Interest[RADIO]Wind");
            var opened = new List<string>();
            Application.LogCallback log = (text, stack, type) => { if (text.StartsWith("Application.OpenURL: ")) opened.Add(text.Substring(21)); };
            Application.logMessageReceived += log;
            try
            {
                Singleton<WebBrowser>.Instance.OpenURL("https://crm.example/lead?who=@[name]&mail=@[email|escape=false]&contact=@{contact|separator=;}&terms=@[terms]");
            }
            finally { Application.logMessageReceived -= log; }

            Assert.Equal("https://crm.example/lead?who=Anna+Nov%C3%A1kov%C3%A1&mail=anna@example.com&contact=Anna+Nov%C3%A1kov%C3%A1%3Banna%40example.com&terms=True", opened.Single());
        }

        [Fact]
        public void PlayMakerActionsUseTheStoreTheMeetingDataSlidesLinksVideosAndUrls()
        {
            Open();
            Fill("Anna Nováková", "anna@example.com");
            Click(Slide2 + "Interest[RADIO]Solar");
            var opened = new List<string>();
            Application.LogCallback log = (text, stack, type) => { if (text.StartsWith("Application.OpenURL: ")) opened.Add(text.Substring(21)); };
            Application.logMessageReceived += log;
            try
            {
                Assert.True(UnityPlayerLoop.Send("PresentationBehaviour/m_AssetBundlesParent/SurveyLogic", "SendEvent", "Submit"));
                Assert.True(UnityPlayerLoop.RunUntil(() => SlideManager.ActualSlideID == 3, 10f));
            }
            finally { Application.logMessageReceived -= log; }

            Assert.Equal("Anna Nováková", CalraTo.Utilities.MeetingDataStorage.GetDataValueString("visitor"));
            Assert.Equal(Path.Combine(Common.CurrentPresentationPath, "Media", "intro.mp4"), Bound("video"));
            Assert.Equal(true, Bound("followUp"));
            Assert.Equal("https://survey.calrato.example/lead?contact=Anna+Nov%C3%A1kov%C3%A1%2Canna%40example.com&interest=Solar", opened.Single());

            Assert.Equal("True", ViewerData.DataBindingManager.Exporter.GetData()["followUp"]);
        }
    }

    // The validation rules of the questionnaire fields, on the viewer's data-binding store.
    [Collection("PlayerLoop")]
    public class QuestionnaireValidationTests
    {
        [Fact]
        public void ValidationRules()
        {
            DataBindingSingleton.InstanceManager = new CalraTo.DataBinding.DataBindingManager();
            QuestionnaireInputValidationComponent Rule(BehaviourType type, string value = null) =>
                (QuestionnaireInputValidationComponent)(PresentationBehaviour.TryParseComponent(new PShapeBehaviour { Type = type, Key = "k", Value = value }, out var c) ? c : null);
            bool Valid(QuestionnaireInputValidationComponent rule, object value)
            {
                ViewerData.DataBindingManager.SetValue("k", value);
                return rule.Validate() == null;
            }

            var required = Rule(BehaviourType.VALIDATION_REQUIRED);
            Assert.False(Valid(required, null) || Valid(required, " ") || Valid(required, false));
            Assert.True(Valid(required, "x") && Valid(required, true) && Valid(required, 0f));
            var email = Rule(BehaviourType.VALIDATION_EMAIL);
            Assert.True(Valid(email, "") && Valid(email, "a.b@c.example"));
            Assert.False(Valid(email, "a@b") || Valid(email, "a b@c.example") || Valid(email, "@c.example"));
            var value = Rule(BehaviourType.VALIDATION_VALUE, "5");
            Assert.True(Valid(value, 5f) && Valid(value, "5.0"));
            Assert.False(Valid(value, 4f) || Valid(value, null));
            Assert.True(Valid(Rule(BehaviourType.VALIDATION_VALUE, "True"), true));
            Assert.Equal("k", value.ValidationResults.Single().Key);
        }
    }
}
