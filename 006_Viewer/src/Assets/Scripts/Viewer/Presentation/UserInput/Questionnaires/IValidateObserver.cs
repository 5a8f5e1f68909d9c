/*
 * Receives the results of a validation run as a sequence.
 */
using System.Collections.Generic;

namespace CalraTo.Viewer.Presentation.UserInput.Questionnaires
{
    public interface IValidateObserver
    {
        void Validated(IEnumerable<ValidationResult> result);
    }
}
