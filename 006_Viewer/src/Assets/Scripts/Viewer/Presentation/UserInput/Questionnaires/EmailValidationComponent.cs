/*
 * Validates an e-mail field: an empty or missing bound value passes, and any other value passes
 * only if its trimmed text matches EMAIL.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SuperPowerXML.Model;

namespace CalraTo.Viewer.Presentation.UserInput.Questionnaires
{
    /// <summary>
    /// A questionnaire field holding an e-mail address when it is filled.
    /// </summary>
    public class EmailValidationComponent : QuestionnaireInputValidationComponent
    {
        private static readonly Regex EMAIL = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public EmailValidationComponent(PShapeBehaviour shapeBehaviour) : base(shapeBehaviour)
        {
        }

        public override IEnumerable<ValidationResult> Validate()
        {
            var value = ViewerData.DataBindingManager.GetValue(Key)?.ToString();
            return SetValidationResults(string.IsNullOrEmpty(value) || EMAIL.IsMatch(value.Trim()));
        }
    }
}
