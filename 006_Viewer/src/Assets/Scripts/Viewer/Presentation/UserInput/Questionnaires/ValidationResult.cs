/*
 * One validation failure, made of an error message, a slide and a key.
 */
using System;

namespace CalraTo.Viewer.Presentation.UserInput.Questionnaires
{
    public class ValidationResult
    {
        public string ErroMessage { get; set; }
        public int Slide { get; set; }
        public string Key { get; set; }

        public override bool Equals(object obj)
        {
            // Equal only to another ValidationResult with the same key, message and slide, with
            // strings compared case-sensitively; null or any other type gives false.
            if (obj is ValidationResult)
                return this.Key.Equals((obj as ValidationResult).Key)
                    && this.ErroMessage.Equals((obj as ValidationResult).ErroMessage)
                    && this.Slide.Equals((obj as ValidationResult).Slide);
            else return false;
        }
    }
}
