/*
 * Reads styling for a questionnaire text control from the shape behaviour's properties: font size,
 * color and placeholder, defaulting to 18, black and an empty string.
 */
using CalraTo.Viewer.Presentation.Behaviours;
using CalraTo.Viewer.Presentation.Slides;
using System;
using SuperPowerXML.Model;
using UnityEngine;
using CalraTo.Viewer.Presentation.Animations.Toolboxes;
using CalraTo.PoolingSystemNS;
using CalraTo.Viewer.Utils;

namespace CalraTo.Viewer.Presentation.UserInput.Questionnaires
{
    public class QuestionnaireTextControlComponent : PresentationBehaviourComponent, IQuestionnaireComponent
    {
        public int FontSize { get; set; }
        public Color Color { get; set; }
        public string Placeholder { get; set; }

        public QuestionnaireTextControlComponent(PShapeBehaviour shapeBehaviour)
            : base(shapeBehaviour)
        {
            FontSize = 18;
            Color = Color.black;

            int fontSize;
            String fontSizeText;
            if(shapeBehaviour.Properties.TryGetValue("FontSize", out fontSizeText))
            {
                // A missing or non-integer FontSize keeps 18.
                if(int.TryParse(fontSizeText, out fontSize))
                {
                    FontSize = fontSize;
                }
            }

            Color = Color.black;
            String colorText;
            if(shapeBehaviour.Properties.TryGetValue("Color", out colorText))
            {
                // Color is parsed only when the entry exists; otherwise black remains.
                Color = ColorUtils.Parse(colorText);
            }

            Placeholder = "";
            String placeholder;
            if (shapeBehaviour.Properties.TryGetValue("Placeholder", out placeholder))
            {
                Placeholder = placeholder;
            }
        }
    }
}
