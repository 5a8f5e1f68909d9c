/*
 * Validator component for one questionnaire input. It stores its latest ValidationResults and
 * pushes them to registered observers when Questionnaire calls HandleObservers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SuperPowerXML.Model;

namespace CalraTo.Viewer.Presentation.UserInput.Questionnaires
{
    public class QuestionnaireInputValidationComponent : PresentationBehaviourComponent, IValidate
    {
        public string ErrorMessage { get; set; }
        public List<IValidateObserver> ValidationObservers = new List<IValidateObserver>();
        /// <summary>
        /// Null means the last validation passed or has not run, and Questionnaire.Reset sets it
        /// back to null.
        /// </summary>
        public IEnumerable<ValidationResult> ValidationResults;

        public int Slide { get; set; }

        public QuestionnaireInputValidationComponent(PShapeBehaviour shapeBehaviour) : base(shapeBehaviour)
        {
            string errorMessage = null;
            if (shapeBehaviour.Properties.TryGetValue("ErrorMessage", out errorMessage))
            {
                ErrorMessage = errorMessage;
            }
        }

        /// <summary>
        /// The base validator reports nothing, which Questionnaire treats as valid.
        /// </summary>
        public virtual IEnumerable<ValidationResult> Validate()
        {

            return null;
        }

        /// <summary>
        /// Keeps the outcome of a validation: no results when valid, else this component's error.
        /// </summary>
        protected IEnumerable<ValidationResult> SetValidationResults(bool valid)
        {
            // A failure yields one result stamped with Key and Slide. A null ErrorMessage becomes
            // an empty string.
            ValidationResults = valid ? null : new[] { new ValidationResult { ErroMessage = ErrorMessage ?? "", Slide = Slide, Key = Key } };
            return ValidationResults;
        }

        /// <summary>
        /// Passes the current ValidationResults to each observer, including null when the input is
        /// valid.
        /// </summary>
        public virtual void HandleObservers()
        {
            foreach (var item in ValidationObservers)
            {
                item.Validated(ValidationResults);
            }
        }

        public void RegisterValidationObserver(IValidateObserver observer)
        {
            // Skips observers already registered, so each is notified once per validation.
            if (!ValidationObservers.Contains(observer))
            {
                ValidationObservers.Add(observer);
            }
        }

        public void UnregisterValidationObserver(IValidateObserver observer)
        {
            if (ValidationObservers.Contains(observer))
            {
                ValidationObservers.Remove(observer);
            }
        }

        /// <summary>
        /// False in this base class. Subclasses can override it.
        /// </summary>
        public virtual bool DataChangedValidation
        {
            get
            {
                return false;
            }
        }

        public override Type GetControlType()
        {
            return typeof(QuestionnaireInputValidationControl);
        }

        public override string ToString()
        {
            return string.Format("{0}, ErrorMessage={1}, Slide={2}]", base.ToString(), ErrorMessage, Slide);
        }

        /// <summary>
        /// Equality uses only Key and ErrorMessage, so two components for the same key with the
        /// same message count as the same validator. Questionnaire's GetValidationComponent and
        /// AddQuestionnaireComponent rely on this.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is QuestionnaireInputValidationComponent)
            {
                var other = (QuestionnaireInputValidationComponent)obj;
                return string.Equals(this.Key, other.Key) && string.Equals(this.ErrorMessage, other.ErrorMessage);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Matches Equals. Key "age" with message "Required" hashes the string "age_Required".
            return (Key + "_" + ErrorMessage).GetHashCode();
        }
    }
}
