using CalraTo.Viewer.Presentation.Behaviours;
using CalraTo.Viewer.Presentation.Slides;
using SuperPowerXML.Model;
using UnityEngine;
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
            MeetingBlock = true;
            if (!Singleton<PresentationControlsBehaviour>.Instance.SlideManager.Questionnaire.Validate())
            {
                ValidationResultsWindow.ClosePresentation = false;
                return;
            }

            SendData();
        }

        public static void SendData()
        {
        }
    }
}
