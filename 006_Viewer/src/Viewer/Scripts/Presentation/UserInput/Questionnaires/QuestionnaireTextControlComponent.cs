using CalraTo.Viewer.Presentation.Behaviours;
using PhysicsSimulator;
using CalraTo.AudioClipUtils;
using CalraTo.Viewer.Presentation.Animations.Nodes;
using CalraTo.Viewer.Presentation.Animations.Properties;
using CalraTo.Viewer.Presentation.Animations.VisualEffects;
using CalraTo.Viewer.Presentation.Behaviours.Inputs;
using CalraTo.Viewer.Presentation.Behaviours.SlideVideos;
using CalraTo.Viewer.Presentation.Cameras.Backgrounds;
using CalraTo.Viewer.Presentation.Media;
using CalraTo.Viewer.Presentation.Slides;
using CalraTo.Viewer.Presentation.Videos.Subtitles;
using System;
using SuperPowerXML.Model;
using UnityEngine;
using CalraTo.Viewer.Presentation.Behaviours.Textures.Generators;
using CalraTo.Viewer.Presentation.Videos.Subtitles.SrtExtractor;
using CalraTo.Viewer.Presentation.Animations.Toolboxes;
using CalraTo.Viewer.Presentation.Animations.CommonProperties;
using CalraTo.PoolingSystemNS;
using CalraTo.Viewer.Presentation.Animations.Properties.Interfaces;
using CalraTo.Viewer.Presentation.Cameras;
using CalraTo.Viewer.Presentation.Cameras.RenderTextureCamera;
using CalraTo.Viewer.Presentation.Animations.CommonProperties.Camera;
using CalraTo.Viewer.Presentation.Animations.CommonProperties.Actions;
using CalraTo.Viewer.Presentation.Animations.CommonProperties.Stroke;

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
