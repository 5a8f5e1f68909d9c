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
using CalraTo.Viewer.Presentation.Videos.Subtitles.SrtExtractor;
using CalraTo.Viewer.Presentation.Animations.Toolboxes;
using CalraTo.Viewer.Presentation.Animations.CommonProperties;
using CalraTo.PoolingSystemNS;
using CalraTo.Viewer.Presentation.Animations.Properties.Interfaces;
using CalraTo.Viewer.Presentation.Cameras;
using CalraTo.Viewer.Presentation.Cameras.RenderTextureCamera;
using CalraTo.Viewer.Presentation.Animations.CommonProperties.Camera;
using CalraTo.Viewer.Presentation.Animations.CommonProperties.Actions;
using CalraTo.Viewer.Presentation.Animations.CommonProperties.Base;
using CalraTo.Viewer.Presentation.Animations.CommonProperties.Stroke;


namespace CalraTo.Viewer.Presentation.UserInput.Questionnaires
{
    public class QuestionnaireSelectableComponent : PresentationBehaviourComponent, IQuestionnaireComponent
    {
        public bool IsSelected { get; set; }

        public QuestionnaireSelectableComponent(PShapeBehaviour shapeBehaviour)
            : base(shapeBehaviour)
        {
            IsSelected = false;
            String csIsSelected;
            if (shapeBehaviour.Properties.TryGetValue("IsSelected", out csIsSelected))
            {
                bool csbIsSelected;
                if (bool.TryParse(csIsSelected, out csbIsSelected))
                {
                    IsSelected = csbIsSelected;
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
