/*
 * Submit control of a questionnaire: a click validates the whole questionnaire and then either
 * opens the validation results window or exports the bound data into the meeting records.
 */
using CalraTo.Viewer.Presentation.Behaviours;
using CalraTo.Viewer.Presentation.Slides;
using SuperPowerXML.Model;
using UnityEngine;
using System.Linq;
using CalraTo.Viewer.Presentation.Animations.Toolboxes;
using CalraTo.PoolingSystemNS;

namespace CalraTo.Viewer.Presentation.UserInput.Questionnaires
{
    public class QuestionnaireSender : PresentationBehaviourControl
    {
        public static bool MeetingBlock;

        public override void Click()
        {
            this.Click(false);
        }

        public override void Click(bool autoClick)
        {
            // The static flag is set on every click, whether or not validation passes.
            MeetingBlock = true;
            if (!Singleton<PresentationControlsBehaviour>.Instance.SlideManager.Questionnaire.Validate())
            {
                // Cleared so that the window's continue action sends the data.
                ValidationResultsWindow.ClosePresentation = false;
                ValidationResultsWindow.Show();
                return;
            }

            SendData();
        }

        /// <summary>
        /// The questionnaire's values go into the presentation meeting (sent to the server with the meeting).
        /// </summary>
        public static void SendData()
        {
            var data = ViewerData.DataBindingManager.Exporter.GetData();
            // Each receiver is optional; a missing data manager or active presentation meeting is
            // skipped.
            ViewerData.MeetingDataManager?.AddDictionaryData(data);

            var presentationMeeting = ViewerData.MeetingStatisticManager?.ActivePresentationMeeting;
            if (presentationMeeting != null)
            {
                presentationMeeting.DictionaryData = data;
            }

            Debug.Log("[Questionnaire] Sent: " + string.Join(", ", data.Select(x => x.Key + "=" + x.Value)));
        }
    }
}
