/*
 * Selects the "wipe" mask and orients it by direction: rotated left for up, rotated right for
 * down, flipped horizontally for left, and unchanged for right or any other value.
 */
using System;
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{
    public class BehaviourWipe : BlendAnimationBase, IDirectionAnimation
    {
        private EnDirection _direction;

        public EnDirection Direction
        {
            get => _direction;
            set => _direction = value;
        }

        protected override String SpriteName
        {
            get => "wipe";
        }

        protected override Vector2[] ModifyBlendCoordinates(Vector2[] uv)
        {
            switch (Direction)
            {
                case EnDirection.DirectionUp:
                    // The rotate helpers build their result without the uv argument.
                    return RotateBlendMaskLeft();
                case EnDirection.DirectionRight:
                    return uv;
                case EnDirection.DirectionDown:
                    return RotateBlendMaskRight();
                case EnDirection.DirectionLeft:
                    return FlipHorizontaly(uv);
                default:
                    return uv;
            }
        }
    }
}
