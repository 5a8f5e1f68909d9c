/*
 * Parses a slider's Min, Max, Actual and Step from the shape behaviour's text properties into
 * floats, with defaults 0, 1, 0 and 1.
 */
using CalraTo.Viewer.Presentation.Behaviours;
using CalraTo.Viewer.Presentation.Slides;
using System;
using System.Globalization;
using SuperPowerXML.Model;
using UnityEngine;
using CalraTo.Viewer.Presentation.Animations.Toolboxes;
using CalraTo.PoolingSystemNS;

namespace CalraTo.Viewer.Presentation.UserInput.Questionnaires
{
    public class QuestionnaireSliderControlComponent : PresentationBehaviourComponent, IQuestionnaireComponent
    {
        /// <summary>
        /// Read by QuestionnaireSlider.Initialize, which applies Min, Max and Step before Actual.
        /// </summary>
        public float Min { get; set; }
        public float Max { get; set; }
        public float Actual { get; set; }
        public float Step { get; set; }


        public QuestionnaireSliderControlComponent(PShapeBehaviour shapeBehaviour)
            : base(shapeBehaviour)
        {
            Min = 0;
            Max = 1;
            Actual = 0;
            Step = 1;

            float min;
            String minText;
            // Each property is parsed with the invariant culture and NumberStyles.Float, so "0.5"
            // and "1e2" read the same on every device while "2,5" fails; a missing or failed entry
            // keeps its default.
            if (shapeBehaviour.Properties.TryGetValue("Min", out minText))
            {
                if (float.TryParse(minText, NumberStyles.Float, CultureInfo.InvariantCulture, out min))
                {
                    Min = min;
                }
            }

            float max;
            String maxText;
            if (shapeBehaviour.Properties.TryGetValue("Max", out maxText))
            {
                if (float.TryParse(maxText, NumberStyles.Float, CultureInfo.InvariantCulture, out max))
                {
                    Max = max;
                }
            }

            float actual;
            String actualText;
            if (shapeBehaviour.Properties.TryGetValue("Actual", out actualText))
            {
                if (float.TryParse(actualText, NumberStyles.Float, CultureInfo.InvariantCulture, out actual))
                {
                    Actual = actual;
                }
            }

            float step;
            String stepText;
            if (shapeBehaviour.Properties.TryGetValue("Step", out stepText))
            {
                if (float.TryParse(stepText, NumberStyles.Float, CultureInfo.InvariantCulture, out step))
                {
                    Step = step;
                }
            }
        }

        public override string ToString()
        {
            return "[QuestionnaireSliderControlComponent: Key=" + Key + ", Value=" + Value + ", TextValue=" + TextValue + ", Type=" + Type + ", Min="+Min+", Max="+Max+", Actual="+Actual+", Step="+Step+"]";
        }
    }
}
