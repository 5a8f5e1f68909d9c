using CalraTo.Viewer.Managers;
using CalraTo.Viewer.Presentation.Behaviours;
using UnityEngine;

namespace CalraTo.Viewer.Presentation.UserInput.Questionnaires
{
    /// <summary>
    /// A shape closing the presentation. A questionnaire that does not validate keeps it open and lists its results
    /// (ValidationResultsWindow); continuing without the questionnaire data lets the next click close it.
    /// </summary>
    public class PresentationClose : PresentationBehaviourControl
    {
        public override void Click(bool autoClick)
        {
            // Uses the questionnaire held by the slide manager.
            if (!Singleton<PresentationControlsBehaviour>.Instance.SlideManager.Questionnaire.Validate())
            {
                // The flag is set before Show, so the results window is opened in its closing
                // mode.
                ValidationResultsWindow.ClosePresentation = true;
                ValidationResultsWindow.Show();
                return;
            }

            // Without a UIManager in the scene, the click does nothing.
            FindObjectOfType<UIManager>()?.Close();
        }
    }
}
