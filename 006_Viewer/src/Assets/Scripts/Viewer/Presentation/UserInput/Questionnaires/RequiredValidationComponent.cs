using System.Collections.Generic;
using SuperPowerXML.Model;

namespace CalraTo.Viewer.Presentation.UserInput.Questionnaires
{
    /// <summary>
    /// A questionnaire field that must be answered: its bound value is neither missing, empty nor false (an unticked checkbox).
    /// </summary>
    public class RequiredValidationComponent : QuestionnaireInputValidationComponent
    {
        public RequiredValidationComponent(PShapeBehaviour shapeBehaviour) : base(shapeBehaviour)
        {
        }

        public override IEnumerable<ValidationResult> Validate()
        {
            var value = ViewerData.DataBindingManager.GetValue(Key);
            // Any bound type is checked through ToString, so whitespace-only text fails. Only a
            // boxed bool false fails the last test, so a bound 0 still passes.
            return SetValidationResults(value != null && !string.IsNullOrWhiteSpace(value.ToString()) && !false.Equals(value));
        }
    }
}
