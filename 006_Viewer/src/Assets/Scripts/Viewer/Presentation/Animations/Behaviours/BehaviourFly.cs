/*
 * Moves the target by an offset of Distance along one of eight directions, setting By from the
 * chosen direction just before each play.
 */
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{
    public class BehaviourFly : BehaviourMove, IDefaultBehaviour, IDirectionAnimation
    {
        private float _distance;

        public float Distance
        {
            get => _distance;
            set => _distance = value;
        }

        private EnDirection _direction;

        public EnDirection Direction
        {
            get => _direction;
            set => _direction = value;
        }

        /// <summary>
        /// Diagonals are not normalized, e.g. UpRight with Distance 100 gives (100, 100, 0), about
        /// 141 units long.
        /// </summary>
        public Vector3 DirectionVector
        {
            get
            {
                switch (Direction)
                {
                    case EnDirection.DirectionLeft:
                        return new Vector3(-1, 0, 0) * Distance;
                    case EnDirection.DirectionUp:
                        return new Vector3(0, 1, 0) * Distance;
                    case EnDirection.DirectionRight:
                        return new Vector3(1, 0, 0) * Distance;
                    case EnDirection.DirectionDown:
                        return new Vector3(0, -1, 0) * Distance;
                    case EnDirection.DirectionUpLeft:
                        return new Vector3(-1, 1, 0) * Distance;
                    case EnDirection.DirectionUpRight:
                        return new Vector3(1, 1, 0) * Distance;
                    case EnDirection.DirectionDownLeft:
                        return new Vector3(-1, -1, 0) * Distance;
                    case EnDirection.DirectionDownRight:
                        return new Vector3(1, -1, 0) * Distance;
                    default:
                        //DirectionUp is default case.
                        Debug.LogError("This direction is not supported. Setting default direction.");
                        return new Vector3(0, 1, 0) * Distance;
                }
            }
        }

        public override void Action()
        {
            // Recomputed on every action, so changes to Direction and Distance apply at the next
            // play.
            By = DirectionVector;
            base.Action();
        }

        public void SetDefault()
        {
            // Captures the start position only once and snaps the target back to it.
            SetInitialOnce();
            SetToInitial();
        }

        public void SetDefaultReverse()
        {
            SetInitialOnce();
            // Reverse makes Update feed time counted down from the duration, so the tween is
            // evaluated from the end of its time range back to the start.
            Reverse = true;
        }
    }
}
