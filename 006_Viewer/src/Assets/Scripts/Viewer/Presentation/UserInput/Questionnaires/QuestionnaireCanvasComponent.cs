using SuperPowerXML.Model;

namespace CalraTo.Viewer.Presentation.UserInput.Questionnaires
{
    /// <summary>
    /// A questionnaire field drawn by hand (QuestionnaireCanvas).
    /// </summary>
    public class QuestionnaireCanvasComponent : PresentationBehaviourComponent, IQuestionnaireComponent
    {
        /// <summary>
        /// Holds no settings of its own. Everything comes from the base component.
        /// </summary>
        public QuestionnaireCanvasComponent(PShapeBehaviour shapeBehaviour) : base(shapeBehaviour)
        {
        }
    }
}
