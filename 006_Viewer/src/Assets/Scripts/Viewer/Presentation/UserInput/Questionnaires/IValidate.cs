/*
 * Runs validation and returns the results as a sequence.
 */
using System.Collections.Generic;

namespace CalraTo.Viewer.Presentation.UserInput.Questionnaires
{
    public interface IValidate
    {
        IEnumerable<ValidationResult> Validate();
    }
}
