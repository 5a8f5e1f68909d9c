/*
 * Behaviour component for a selectable questionnaire item that reads the "IsSelected" shape
 * property and copies it into Value.
 */
using CalraTo.Viewer.Presentation.Behaviours;
using CalraTo.Viewer.Presentation.Slides;
using System;
using SuperPowerXML.Model;
using UnityEngine;
using CalraTo.Viewer.Presentation.Animations.Toolboxes;
using CalraTo.PoolingSystemNS;


namespace CalraTo.Viewer.Presentation.UserInput.Questionnaires
{
    public class QuestionnaireSelectableComponent : PresentationBehaviourComponent, IQuestionnaireComponent
    {
        public bool IsSelected { get; set; }

        public QuestionnaireSelectableComponent(PShapeBehaviour shapeBehaviour)
            : base(shapeBehaviour)
        {
            IsSelected = false;
            String isSelectedText;
            // A missing entry, or text that bool.TryParse rejects such as "yes", leaves the
            // default false; "True" and "false" parse in any letter case.
            if (shapeBehaviour.Properties.TryGetValue("IsSelected", out isSelectedText))
            {
                bool isSelected;
                if (bool.TryParse(isSelectedText, out isSelected))
                {
                    IsSelected = isSelected;
                }
            }

            this.Value = this.IsSelected;
        }

        public override string ToString()
        {
            return "[QuestionnaireSelectableComponent: Key="+Key+", Value="+Value+", TextValue="+TextValue+", Type="+Type+", IsSelected="+IsSelected+"]";
        }
    }
}
