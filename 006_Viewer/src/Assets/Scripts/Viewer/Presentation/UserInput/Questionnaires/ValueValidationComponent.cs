/*
 * Checks that the bound value equals TextValue: as floats when both parse with the invariant
 * culture, else as text ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SuperPowerXML.Model;

namespace CalraTo.Viewer.Presentation.UserInput.Questionnaires
{
    /// <summary>
    /// A questionnaire field that must hold the value the behaviour names (numbers compared as numbers).
    /// </summary>
    public class ValueValidationComponent : QuestionnaireInputValidationComponent
    {
        public ValueValidationComponent(PShapeBehaviour shapeBehaviour) : base(shapeBehaviour)
        {
        }

        public override IEnumerable<ValidationResult> Validate()
        {
            var value = System.Convert.ToString(ViewerData.DataBindingManager.GetValue(Key), CultureInfo.InvariantCulture);
            // "2.50" and "2.5" match as 2.5, and "Yes" and "yes" match as text; a missing value
            // becomes an empty string and fails as text against a non-empty TextValue.
            bool valid = float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)
                && float.TryParse(TextValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var expected)
                ? number == expected
                : string.Equals(value, TextValue, StringComparison.OrdinalIgnoreCase);
            return SetValidationResults(valid);
        }
    }
}
