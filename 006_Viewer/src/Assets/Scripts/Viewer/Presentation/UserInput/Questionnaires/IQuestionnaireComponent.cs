namespace CalraTo.Viewer.Presentation.UserInput.Questionnaires
{
    /// <summary>
    /// Marks the behaviour components that are questionnaire fields.
    /// </summary>
    public interface IQuestionnaireComponent
    {
    }
}
