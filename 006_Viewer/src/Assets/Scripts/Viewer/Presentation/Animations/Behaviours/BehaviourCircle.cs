/*
 * Selects the "circle" mask for the blend animation and, by direction, uses the inverted mask for
 * DirectionIn or the normal one for DirectionOut.
 */
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{
    public class BehaviourCircle : BlendAnimationBase, IDirectionAnimation
    {
        private EnDirection _direction;

        public EnDirection Direction
        {
            get => _direction;
            set => _direction = value;
        }

        protected override string SpriteName => "circle";

        /// <summary>
        /// The UVs come back unchanged in every case; only the mask choice differs, and other
        /// directions leave the mask as it is.
        /// </summary>
        protected override Vector2[] ModifyBlendCoordinates(Vector2[] uv)
        {
            switch (Direction)
            {
                case EnDirection.DirectionIn:
                    SetInvertBlendMask();
                    return uv;
                case EnDirection.DirectionOut:
                    SetNormalBlendMask();
                    return uv;
                default:
                    return uv;
            }
        }
    }
}
