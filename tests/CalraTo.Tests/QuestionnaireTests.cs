/*
 * Drives the survey presentation through the player loop and checks its questionnaire slide end to
 * end. It covers field values landing in the data-binding store under their keys, validation
 * blocking a send and listing its messages, and sent answers reaching the presentation meeting and
 * the server. It also checks data-bound URLs being expanded from the store and PlayMaker actions
 * reading it. Open, Run, Fill and Leave are the shared steps: Open reaches the files screen and
 * waits for downloads before Run opens the file and moves to slide 2, where every Slide2 path
 * resolves. The second class builds validation components directly and checks each rule against
 * values set in the store.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.MeetingsManagement;
using CalraTo.MeetingsManagement.Models;
using CalraTo.Shared;
using CalraTo.Viewer.Managers;
using CalraTo.Viewer.Presentation;
using CalraTo.Viewer.Presentation.UserInput.Questionnaires;
using SuperPowerXML.Model;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CalraTo.Tests
{
    // Questionnaires, data binding and PlayMaker actions on the shipped "Visitor Survey.pptx" run in the viewer from the files
    // screen (the viewer tests' scenes, with the validation results window), signed in against the server stand-in.
    [Collection("PlayerLoop")]
    public class QuestionnaireTests : LocalDataServices
    {
        /// <summary>
        /// Hierarchy prefix of the questionnaire slide's shapes; every Find, Click and Type below
        /// appends a shape name to it, so they only resolve once GoTo(2) has shown that slide.
        /// </summary>
        const string Slide2 = Slides + "slide2/";

        public QuestionnaireTests() : base(true) { }

        /// <summary>
        /// Reads the live store, which holds boxed strings, bools and floats, so the asserts
        /// compare against literals of the matching type, such as 8f rather than 8.
        /// </summary>
        static object Bound(string key) => ViewerData.DataBindingManager.GetValue(key);

        // Signed in, on the files screen once the store is downloaded, the survey run and its questionnaire slide shown.
        static void Open()
        {
            // The downloads must finish before Run opens the survey from the store.
            OnFilesScreen();
            WaitForDownloads();
            Run();
        }

        static void Run()
        {
            // The presentation is opened and brought to its first slide, and only then moved to
            // slide 2.
            Get<ICalraToFileManager>().Open(StoreFile("Visitor Survey.pptx"));
            FirstSlide();
            GoTo(2);
        }

        /// <summary>
        /// Each field shape holds a spawned QuestionnaireInputField(Clone) child; typing into that
        /// child, not the shape, is what stores the value under the field's key.
        /// </summary>
        static void Type(string field, string text) => Assert.True(UnityPlayerLoop.TypeText(Slide2 + field + "/QuestionnaireInputField(Clone)", text));

        static void Fill(string name, string email)
        {
            Type("Name", name);
            Type("Email", email);
            // Ticking Terms is what Bound("terms") later reads as true and the sent form carries
            // as "True".
            Click(Slide2 + "Terms");
        }

        /// <summary>
        /// Uses activeInHierarchy, so a message counts as hidden when it or any parent is inactive.
        /// </summary>
        static bool Shown(string shape) => Find(Slide2 + shape).activeInHierarchy;

        /// <summary>
        /// DictionaryData on this meeting stays null until a form is sent.
        /// </summary>
        static PresentationMeeting Meeting => Get<IMeetingStatisticsController>().ActivePresentationMeeting;

        static void Leave()
        {
            Click("PresentationBehaviour/m_UIManager/m_CloseButton");
            // Waiting for both the presentation to be gone and the Sales tile to show keeps a
            // following Run or CloseMeeting from racing the teardown.
            Assert.True(Until(() => Find("PresentationBehaviour") == null && Find("CurrentFolderView/m_FilesGridContent/Sales") != null, 10f));
        }

        [Fact]
        public void FieldsStoreTheirValuesUnderTheirKeys()
        {
            Open();
            Assert.Equal("Your name", Find(Slide2 + "Name/QuestionnaireInputField(Clone)/Text Area/Placeholder").GetComponent<TMPro.TMP_Text>().text);
            Type("Name", "Anna Nováková");
            Click(Slide2 + "Newsletter");
            // Wind then Solar: the radio group keeps only the last choice, so interest becomes
            // Solar and Wind's tick image turns off.
            Click(Slide2 + "Interest[RADIO]Wind");
            Click(Slide2 + "Interest[RADIO]Solar");
            Assert.True(UnityPlayerLoop.Drag(Slide2 + "RatingBar", 150, 0)); // from its middle to three quarters
            // Ten frames let the input and slider events reach the store before the asserts.
            UnityPlayerLoop.RunFrames(10);

            Assert.Equal(2, SlideManager.ActualSlideID);
            Assert.Equal("Anna Nováková", Bound("name"));
            Assert.Equal(true, Bound("newsletter"));
            // A checkbox shows its tick by enabling its RawImage, so this checks the view as well
            // as the store.
            Assert.True(Find(Slide2 + "Newsletter").GetComponent<RawImage>().enabled);
            Assert.Equal("Solar", Bound("interest"));
            Assert.False(Find(Slide2 + "Interest[RADIO]Wind").GetComponent<RawImage>().enabled);
            Assert.Equal(8f, Bound("rating"));
        }

        [Fact]
        public void SliderTakesItsFractionalStepOnADeviceWithADecimalComma()
        {
            OnFilesScreen();
            WaitForDownloads();
            var file = StoreFile("Visitor Survey.pptx");
            // Slide 2 is defined in the extracted presentation folder as NewPresentation-2.json;
            // rewriting its Step from "1" to "0.5" before Run makes the slider load a half step.
            var slide = Path.Combine(file.FileModel.Path, file.GetAivName(), "NewPresentation-2.json");
            File.WriteAllText(slide, File.ReadAllText(slide).Replace("\"Step\": \"1\"", "\"Step\": \"0.5\""));
            var culture = CultureInfo.CurrentCulture;
            // Czech formatting uses a decimal comma, so reading "0.5" by the current culture's
            // rules would not give one half.
            CultureInfo.CurrentCulture = new CultureInfo("cs-CZ");
            try
            {
                Run();
                Assert.True(UnityPlayerLoop.Drag(Slide2 + "RatingBar", 150, 0));
                UnityPlayerLoop.RunFrames(10);
                // The same drag now lands between whole steps, and 8.5 is kept only if the half
                // step was read correctly.
                Assert.Equal(8.5f, Bound("rating"));
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void InvalidFieldsAreShownAndStopSending()
        {
            Open();
            Assert.False(Shown("NameRequired") || Shown("EmailInvalid") || Shown("TermsNotAccepted"));
            // Only the e-mail is filled, and wrongly, so the name, e-mail and terms rules all fail
            // on Send.
            Type("Email", "anna-at-example");
            Click(Slide2 + "Send");
            UnityPlayerLoop.RunFrames(5);

            Assert.True(Shown("NameRequired") && Shown("EmailInvalid") && Shown("TermsNotAccepted"));
            // The results window lists one row per failed rule in this order, each row's Text
            // child holding the message.
            Assert.Equal(new[] { "Please enter your name.", "Please enter a valid e-mail address.", "Please accept the terms." },
                Find("ValidationResultsWindow/ListTransform").transform.Cast<Transform>().Select(x => x.GetComponentInChildren<Text>().text));
            // A failed validation keeps the form out of the meeting.
            Assert.Null(Meeting.DictionaryData);

            // Correcting the e-mail hides its message at once, without another Send.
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

            // The window's continue message sends the form despite the failed rules, storing
            // whatever was typed.
            Assert.True(UnityPlayerLoop.Send("ValidationResultsWindow", "ContinueWithouthQuestionnaireData"));
            Assert.Equal("anna-at-example", Meeting.DictionaryData["email"]);
            // An unticked checkbox goes into DictionaryData as the string "False".
            Assert.Equal("False", Meeting.DictionaryData["terms"]);
            // IgnoreValidation is back to false afterwards, so the next Send is validated again.
            Assert.False(SlideManager.Questionnaire.IgnoreValidation);
        }

        [Fact]
        public void SentFormGoesIntoThePresentationMeetingAndToTheServerWithTheMeeting()
        {
            Open();
            Fill("Anna Nováková", "anna@example.com");
            Click(Slide2 + "Interest[RADIO]Wind");
            Click(Slide2 + "Send");
            Assert.Equal("Anna Nováková", Meeting.DictionaryData["name"]);
            Assert.Equal("Wind", Meeting.DictionaryData["interest"]);
            // A valid form is sent directly and the results window stays inactive.
            Assert.False(Find("ValidationResultsWindow").activeSelf);

            // Leave comes first, so the presentation meeting is closed before the meeting that
            // holds it.
            Leave();
            Wait(Get<IMeetingsController>().CloseMeeting("Trade fair", null, null, null));
            Get<CalraTo.SceneManagement.ISceneManager>().LoadSceneAsync("HomeScreen"); // as the end-meeting form does
            // The server state is read next, so the files view has to be gone first.
            Assert.True(Until(() => Find("CurrentFolderView") == null, 10f));
            var uploaded = m_Server.State.Meetings.Single(x => (string)x["Title"] == "Trade fair")["PresentationMeetings"][0];
            Assert.Equal(130, (int)uploaded["IdContentMetadata"]);
            Assert.Equal("anna@example.com", (string)uploaded["DictionaryData"]["email"]);
            // terms travels as the string "True", as the ticked checkbox was stored.
            Assert.Equal("True", (string)uploaded["DictionaryData"]["terms"]);
        }

        [Fact]
        public void AnswersEnteredEarlierInThisMeetingComeBack()
        {
            Open();
            Fill("Anna Nováková", "anna@example.com");
            Click(Slide2 + "Newsletter");
            // Moving to slide 4 unloads slide 2, so the text seen after returning is rebuilt from
            // stored answers rather than kept by the old objects.
            GoTo(4);
            Assert.False(SlideManager.GetIsSlidePrepared(2));
            GoTo(2);
            Assert.Equal("Anna Nováková", Find(Slide2 + "Name/QuestionnaireInputField(Clone)").GetComponent<TMPro.TMP_InputField>().text);

            Leave();
            // Leaving and opening the survey again within the same meeting still brings back the
            // e-mail, the newsletter tick and the terms value.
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
            // A click on the bar sets some rating, which the reset must bring back to 0.
            Click(Slide2 + "RatingBar");
            Assert.True(UnityPlayerLoop.Send("PresentationBehaviour", "ResetQuestionnaire"));
            // Each field type resets to its own empty value: text to "", the radio key to null
            // with no tick shown, the checkbox to false and the slider to 0f.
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
            // OsOpener names the file that records what the OS is asked to open; OpenerNoted waits
            // until that file holds an entry.
            string opened = OsOpener();
            // @[key] inserts one stored value, percent-encoded as UTF-8 with spaces as %20, unless
            // escape=false leaves it raw; @{group|separator=;} joins the group's values and
            // escapes the result, so the separator arrives as %3B.
            Singleton<WebBrowser>.Instance.OpenURL("https://crm.example/lead?who=@[name]&mail=@[email|escape=false]&contact=@{contact|separator=;}&terms=@[terms]");
            Assert.True(Until(() => OpenerNoted(opened)));
            Assert.Equal("https://crm.example/lead?who=Anna%20Nov%C3%A1kov%C3%A1&mail=anna@example.com&contact=Anna%20Nov%C3%A1kov%C3%A1%3Banna%40example.com&terms=True", File.ReadAllLines(opened).Single());
        }

        [Fact]
        public void AFilteredGroupSkipsAFieldLeftEmpty()
        {
            Open();
            Type("Name", "Anna");
            string opened = OsOpener();
            // The filter keeps only group values containing "n": the empty e-mail is dropped, so
            // no separator follows the name.
            Singleton<WebBrowser>.Instance.OpenURL("https://crm.example/lead?contact=@{contact|filter=value Contains n}");
            Assert.True(Until(() => OpenerNoted(opened)));
            Assert.Equal("https://crm.example/lead?contact=Anna", File.ReadAllLines(opened).Single());
        }

        [Fact]
        public void PlayMakerActionsUseTheStoreTheMeetingDataSlidesLinksVideosAndUrls()
        {
            Open();
            Fill("Anna Nováková", "anna@example.com");
            Click(Slide2 + "Interest[RADIO]Solar");
            string opened = OsOpener();
            // Sending Submit to the SurveyLogic object fires its PlayMaker FSM, whose actions move
            // to slide 3 and open a URL; both are awaited together.
            Assert.True(UnityPlayerLoop.Send("PresentationBehaviour/m_AssetBundlesParent/SurveyLogic", "SendEvent", "Submit"));
            Assert.True(Until(() => SlideManager.ActualSlideID == 3 && OpenerNoted(opened), 10f));

            // The FSM copied the name into meeting data under visitor.
            Assert.Equal("Anna Nováková", CalraTo.Utilities.MeetingDataStorage.GetDataValueString("visitor"));
            // A media path is bound as resolved against the running presentation's folder.
            Assert.Equal(Path.Combine(Common.CurrentPresentationPath, "Media", "intro.mp4"), Bound("video"));
            Assert.Equal(true, Bound("followUp"));
            // This URL joins the contact group with a comma, which arrives escaped as %2C.
            Assert.Equal("https://survey.calrato.example/lead?contact=Anna%20Nov%C3%A1kov%C3%A1%2Canna%40example.com&interest=Solar", File.ReadAllLines(opened).Single());

            // The exporter hands bound values out as strings, so the bool followUp comes back as
            // "True".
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
            // The rules are built against a new DataBindingManager, so no value from an earlier
            // test is in it.
            DataBindingSingleton.InstanceManager = new CalraTo.DataBinding.DataBindingManager();
            // TryParseComponent turns a shape behaviour of the given validation type, bound to key
            // k, into its component, or the cast gets null when parsing fails.
            QuestionnaireInputValidationComponent Rule(BehaviourType type, string value = null) =>
                (QuestionnaireInputValidationComponent)(PresentationBehaviour.TryParseComponent(new PShapeBehaviour { Type = type, Key = "k", Value = value }, out var c) ? c : null);
            // Validate returns null when the rule holds.
            bool Valid(QuestionnaireInputValidationComponent rule, object value)
            {
                ViewerData.DataBindingManager.SetValue("k", value);
                return rule.Validate() == null;
            }

            var required = Rule(BehaviourType.VALIDATION_REQUIRED);
            // Required rejects null, whitespace-only text and false, but takes any text, true and
            // even 0f, so a slider at zero counts as answered.
            Assert.False(Valid(required, null) || Valid(required, " ") || Valid(required, false));
            Assert.True(Valid(required, "x") && Valid(required, true) && Valid(required, 0f));
            var email = Rule(BehaviourType.VALIDATION_EMAIL);
            // Email lets empty text pass and rejects a domain without a dot, a space, or nothing
            // before the @.
            Assert.True(Valid(email, "") && Valid(email, "a.b@c.example"));
            Assert.False(Valid(email, "a@b") || Valid(email, "a b@c.example") || Valid(email, "@c.example"));
            var value = Rule(BehaviourType.VALIDATION_VALUE, "5");
            // Value compares numbers as numbers: 5f and "5.0" both match "5", while 4f and null do
            // not.
            Assert.True(Valid(value, 5f) && Valid(value, "5.0"));
            Assert.False(Valid(value, 4f) || Valid(value, null));
            Assert.True(Valid(Rule(BehaviourType.VALIDATION_VALUE, "True"), true));
            // After two failing calls the value rule holds one result, keyed k, not one per
            // failure.
            Assert.Equal("k", value.ValidationResults.Single().Key);
        }
    }
}
