/*
 * Text input variant of QuestionnaireTextControlComponent with the same property parsing;
 * QuestionnaireTextInput.Initialize casts its component to this type.
 */
using CalraTo.Viewer.Presentation.Behaviours;
using CalraTo.Viewer.Presentation.Slides;
using SuperPowerXML.Model;
using UnityEngine;
using CalraTo.Viewer.Presentation.Animations.Toolboxes;
using CalraTo.PoolingSystemNS;

namespace CalraTo.Viewer.Presentation.UserInput.Questionnaires
{
    public class QuestionnaireTextInputControlComponent : QuestionnaireTextControlComponent, IQuestionnaireComponent
    {
        public QuestionnaireTextInputControlComponent(PShapeBehaviour shapeBehaviour)
            : base(shapeBehaviour)
        {

        }
    }
}
