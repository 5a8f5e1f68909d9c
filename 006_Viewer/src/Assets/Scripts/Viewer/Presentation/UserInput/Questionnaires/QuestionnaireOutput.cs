namespace CalraTo.Viewer.Presentation.UserInput.Questionnaires
{
    /// <summary>
    /// A questionnaire output field: its data object (QuestionnaireOutputDataObject) shows the value of its key.
    /// </summary>
    public class QuestionnaireOutput : QuestionnaireControl
    {
    }
}
