/*
 * ToolBox attached as the default toolbox of questionnaire input controls. It reports the stored
 * selected shape and a gesture flag, and its click and press overrides perform no action.
 */
using UnityEngine;
using CalraTo.Viewer.Presentation.Animations.Toolboxes;
using System.Numerics;
using CalraTo.Viewer.Presentation.Slides;
using CalraTo.Viewer.Presentation.Animations;

namespace CalraTo.Viewer.Presentation.UserInput
{
    public class ToolBoxUserInputComponent : ToolBox
    {
        private bool pinching;
        private bool twisting;
        private System.Numerics.Vector2 oldTouch;

        private Shape _selectedShape;
        /// <summary>
        /// True while either a pinch or a twist is in progress.
        /// </summary>
        public bool FingerGesturesInProgress
        {
            get
            {
                if (pinching || twisting) return true;
                return false;
            }
        }
        public override Shape SelectedShape
        {
            get
            {
                return _selectedShape;
            }
        }


        void Start()
        {

        }

        public override void DoubleClick()
        {
        }

        /// <summary>
        /// Restores the shape's transform through ResetTransform(true).
        /// </summary>
        void Reset(Shape shape)
        {
            shape.ResetTransform(true);
        }



        /// <summary>
        /// Forwards to Click(false), which performs no action.
        /// </summary>
        public override void Click()
        {
            Click(false);
        }

        public override void Click(bool autoClick)
        {
        }



        public override void Press(bool isDown)
        {
        }

        void PunchScale(Shape shape)
        {
        }

        void DragShape(Shape shape)
        {
        }
    }
}
