/*
 * Shows or hides this control's GameObject as the validation message for one data key. Initialize
 * links it to the questionnaire's validation component and registers it as validation observer and
 * as data-binding observer for its key. Data changes and validation callbacks then run Validate,
 * which activates the object only when results exist and the questionnaire allows showing them.
 * OnDestroy unregisters both observers.
 */
using System.Collections;
using System.Collections.Generic;
using SuperPowerXML.Model;
using UnityEngine;
using CalraTo.Viewer.Presentation.Behaviours;
using System.Diagnostics.Contracts;

namespace CalraTo.Viewer.Presentation.UserInput.Questionnaires
{
    public class QuestionnaireInputValidationControl : QuestionnaireControl, IDataBindingObserver, IValidateObserver
    {
        public string Key;
        public bool IsDestroyed;

        public QuestionnaireInputValidationComponent ValidationComponent;

        public virtual void Validated(IEnumerable<ValidationResult> result)
        {
            // The passed results are not read; visibility is recomputed from the validation
            // component's own results.
            this.Validate();
        }

        public virtual void ValueChanged(string key, object value)
        {
            // Only a component flagged for validation on data change re-validates here; otherwise
            // any change hides the message and clears its results.
            if (ValidationComponent != null && ValidationComponent.DataChangedValidation)
            {
                ValidationComponent.Validate();
                this.Validate();
            }
            else
            {
                HideValidationError();
            }
        }

        public override void Initialize(PresentationBehaviourComponent component)
        {
            this.Key = component.Key;
            ValidationComponent = Singleton<PresentationControlsBehaviour>.Instance.SlideManager.Questionnaire.GetValidationComponent(component as QuestionnaireInputValidationComponent);
            if (ValidationComponent != null)
            {
                ValidationComponent.RegisterValidationObserver(this);
            }
            ViewerData.DataBindingManager.RegisterObserver(this, Key);
            base.Initialize(component);
            // Sets the initial visibility right after registration.
            Validate();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Set before unregistering so later HideValidationError calls leave the destroyed
            // object alone.
            IsDestroyed = true;
            ViewerData.DataBindingManager.UnregisterObserver(this, Key);
            if (ValidationComponent != null)
            {
                ValidationComponent.UnregisterValidationObserver(this);
            }
        }

        public void Validate()
        {
            if (ValidationComponent == null)
            {
                HideValidationError();
                return;
            }
            if (ValidationComponent.ValidationResults != null && Singleton<PresentationControlsBehaviour>.Instance.SlideManager.Questionnaire.CanShowValidationError(ValidationComponent))
            {
                ShowValidationError();
            }
            else
            {
                HideValidationError();
            }
        }

        public void ShowValidationError()
        {
            this.gameObject.SetActive(true);
        }

        public void HideValidationError()
        {
            if (ValidationComponent != null)
            {
                // With the results cleared, a later Validate keeps the message hidden until the
                // component validates again.
                ValidationComponent.ValidationResults = null;
            }
            if (!IsDestroyed && this.gameObject != null)
            {
                this.gameObject.SetActive(false);
            }
        }
    }
}
