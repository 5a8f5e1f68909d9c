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

            int glFontSize;
            String CsFontSize;
            if(shapeBehaviour.Properties.TryGetValue("FontSize", out CsFontSize))
            {
                if(int.TryParse(CsFontSize, out glFontSize))
                {
                    FontSize = glFontSize;
                }
            }

            Color = Color.black;
            String csColor;
            if(shapeBehaviour.Properties.TryGetValue("Color", out csColor))
            {
                Color = ColorUtils.Parse(csColor);
            }

            Placeholder = "";
            String csPlaceholder;
            if (shapeBehaviour.Properties.TryGetValue("Placeholder", out csPlaceholder))
            {
                Placeholder = csPlaceholder;
            }
        }
    }
}
