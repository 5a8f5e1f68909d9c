/*
 * Moves a RectTransform along a Vectrosity line by tweening a path parameter from 0 to 1 and
 * placing the target at that fraction of the line.
 */
using UnityEngine;
using Vectrosity;

namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{
    public class BehaviourFollowPath : BaseBehaviourAnimation<float>
    {
        public bool Relative;

        public VectorLine Line { get; set; }

        private Vector3 _lastPoint;

        private RectTransform m_RectTransform { get; set; }

        private void Awake()
        {
            // Initial is always 0, so To 1 covers the whole line.
            To = 1;
            m_RectTransform = Target?.GetComponent<RectTransform>();
        }

        /// <summary>
        /// Receives the eased parameter, not elapsed time.
        /// </summary>
        protected override void Tween(float t)
        {
            if (Line == null)
            {
                return;
            }

            Vector3 point = Line.GetPoint3D01(t);
            if (t == 0)
            {
                // Resetting here makes the first relative step a zero offset.
                _lastPoint = point;
            }

            // Relative mode adds only the movement since the last point, so the target keeps its
            // own offset from the line.
            if (!Relative)
            {
                m_RectTransform.localPosition = point;
            }
            else
            {
                //Fazer delta do movimento. Ponto atual menos Ultimo ponto
                m_RectTransform.localPosition += point - _lastPoint;
            }

            _lastPoint = point;
        }

        public override float GetInitial()
        {
            return 0;
        }

        public override void Action()
        {
            base.Action();
        }
    }
}
