using System.Collections.Generic;
using CalraTo.Viewer.Presentation.Behaviours;
using CalraTo.Viewer.Presentation.Slides;
using Newtonsoft.Json;
using UnityEngine;

namespace CalraTo.Viewer.Presentation.UserInput.Questionnaires
{
    /// <summary>
    /// A questionnaire field drawn by hand: each press and drag is a stroke of pointer positions; a finished stroke hands
    /// the drawing (the strokes as JSON lists of [x, y]) to its data object (OnDrawingCompleted).
    /// </summary>
    public class QuestionnaireCanvas : QuestionnaireControl
    {
        /// <summary>
        /// Each inner list is one stroke and each point is a two-element [x, y] array, so the JSON
        /// reads [[[x, y], ...], ...].
        /// </summary>
        private readonly List<List<float[]>> m_Strokes = new List<List<float[]>>();

        public override void Initialize(PresentationBehaviourComponent component)
        {
            // Each Initialize starts an empty drawing. Strokes from an earlier use are never sent
            // again.
            m_Strokes.Clear();
            base.Initialize(component);
        }

        public override void Press(bool isDown)
        {
            // A stroke drawn is no swipe of the slide.
            Singleton<PresentationControlsBehaviour>.Instance.SlideManager.SetCanSwipe(GetComponent<Shape>().Slide.ID, !isDown);
            if (isDown)
            {
                m_Strokes.Add(new List<float[]>());
                AddPoint();
            }
            else if (m_Strokes.Count > 0)
            {
                // Every release sends the whole drawing so far, not just the last stroke. A
                // release with no stroke yet sends nothing.
                SendMessage("OnDrawingCompleted", JsonConvert.SerializeObject(m_Strokes), SendMessageOptions.DontRequireReceiver);
            }
        }

        public override void Drag(Vector2 delta)
        {
            // A drag that comes before any press has no stroke to extend.
            if (m_Strokes.Count > 0)
            {
                AddPoint();
            }
        }

        private void AddPoint()
        {
            // Points are in screen pixels.
            var position = UnityEngine.Input.mousePosition;
            m_Strokes[m_Strokes.Count - 1].Add(new[] { position.x, position.y });
        }
    }
}
