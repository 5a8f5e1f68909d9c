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

            float glMin;
            String csMin;
            if (shapeBehaviour.Properties.TryGetValue("Min", out csMin))
            {
                if (float.TryParse(csMin, NumberStyles.Float, CultureInfo.InvariantCulture, out glMin))
                {
                    Min = glMin;
                }
            }

            float glMax;
            String csMax;
            if (shapeBehaviour.Properties.TryGetValue("Max", out csMax))
            {
                if (float.TryParse(csMax, NumberStyles.Float, CultureInfo.InvariantCulture, out glMax))
                {
                    Max = glMax;
                }
            }

            float glActual;
            String csActual;
            if (shapeBehaviour.Properties.TryGetValue("Actual", out csActual))
            {
                if (float.TryParse(csActual, NumberStyles.Float, CultureInfo.InvariantCulture, out glActual))
                {
                    Actual = glActual;
                }
            }

            float glStep;
            String csStep;
            if (shapeBehaviour.Properties.TryGetValue("Step", out csStep))
            {
                if (float.TryParse(csStep, NumberStyles.Float, CultureInfo.InvariantCulture, out glStep))
                {
                    Step = glStep;
                }
            }
        }

        public override string ToString()
        {
            return "[QuestionnaireSliderControlComponent: Key=" + Key + ", Value=" + Value + ", TextValue=" + TextValue + ", Type=" + Type + ", Min="+Min+", Max="+Max+", Actual="+Actual+", Step="+Step+"]";
        }
    }
}
