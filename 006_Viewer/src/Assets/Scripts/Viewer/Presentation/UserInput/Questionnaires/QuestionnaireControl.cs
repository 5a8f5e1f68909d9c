/*
 * Ties a control to Questionnaire resets for its lifetime, reinitializing it from its stored data
 * component.
 */
using System;
using UnityEngine;

namespace CalraTo.Viewer.Presentation.UserInput.Questionnaires
{
    public class QuestionnaireControl : PresentationBehaviourControl
    {
        public virtual void Awake()
        {
            Questionnaire.OnReset += HandleOnReset;
        }

        public virtual void OnDestroy()
        {
            // Unsubscribing here keeps the static event from calling destroyed controls.
            Questionnaire.OnReset -= HandleOnReset;
        }

        private void HandleOnReset(object sender, EventArgs e)
        {
            Initialize(DataComponent);
        }
    }
}
