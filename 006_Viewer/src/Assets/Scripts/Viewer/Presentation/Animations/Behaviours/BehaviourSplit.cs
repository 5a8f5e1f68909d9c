/*
 * Selects the "split" mask and, for vertical directions, inverts it for DirectionVerticalIn or
 * keeps the normal mask for DirectionVerticalOut.
 */
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{
    public class BehaviourSplit : BlendAnimationBase, IDirectionAnimation
    {
        private EnDirection _direction;

        public EnDirection Direction
        {
            get => _direction;
            set => _direction = value;
        }

        protected override string SpriteName => "split";

        /// <summary>
        /// The UVs come back unchanged; other directions leave the mask as it is.
        /// </summary>
        protected override Vector2[] ModifyBlendCoordinates(Vector2[] uv)
        {
            switch (Direction)
            {
                case EnDirection.DirectionVerticalIn:
                    SetInvertBlendMask();
                    return uv;
                case EnDirection.DirectionVerticalOut:
                    SetNormalBlendMask();
                    return uv;
                default:
                    return uv;
            }
        }
    }
}
