/*
 * Carries the data of one shape behaviour, namely its key, value, type and optional group, plus
 * the Shape it is attached to. It maps the behaviour type to the MonoBehaviour control that
 * Questionnaire attaches for it.
 */
using CalraTo.Viewer.Presentation.Slides;
using SuperPowerXML.Model;
using System;
using UnityEngine;

namespace CalraTo.Viewer.Presentation.UserInput
{
    public class PresentationBehaviourComponent
    {

        public string Key { get; set; }
        public object Value { get; set; }
        public string TextValue { get; set; }
        public string Group { get; set; }
        public BehaviourType Type { get; set; }
        public Shape Shape { get; set; }

        public PresentationBehaviourComponent(PShapeBehaviour shapeBehaviour)
        {
            Key = shapeBehaviour.Key;
            // Value and TextValue both start as the same behaviour value. Value is typed object so
            // that data objects receive it through InputValue.
            Value = shapeBehaviour.Value;
            TextValue = shapeBehaviour.Value;
            Type = shapeBehaviour.Type;
            
            string group = "";

            // When no "Group" property exists, TryGetValue writes null, so Group stays null.
            if (shapeBehaviour.Properties.TryGetValue("Group", out group))
            {
                Group = group;
            }
        }

        public override string ToString()
        {
            return string.Format("[PresentationBehaviourComponent: Key={0}, Value={1}, TextValue={2}, Type={3}]", Key, Value, TextValue, Type);
        }

        /// <summary>
        /// Looks up the control class for Type through PresentationBehaviour.GetControl. When the
        /// result is null, Questionnaire attaches no control for this component.
        /// </summary>
        public virtual Type GetControlType()
        {
            return PresentationBehaviour.GetControl(Type);
        }
    }
}
