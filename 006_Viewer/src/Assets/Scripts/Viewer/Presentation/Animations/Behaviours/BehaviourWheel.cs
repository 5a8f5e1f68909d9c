/*
 * Selects the "wheel" mask and mirrors its UVs horizontally for DirectionRight; every other
 * direction keeps the UVs as given.
 */
using System;
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{
    public class BehaviourWheel : BlendAnimationBase, IDirectionAnimation
    {
        private EnDirection _direction;

        public EnDirection Direction
        {
            get => _direction;
            set => _direction = value;
        }

        protected override String SpriteName => "wheel";

        protected override Vector2[] ModifyBlendCoordinates(Vector2[] uv)
        {
            switch (Direction)
            {
                case EnDirection.DirectionRight:
                    return FlipHorizontaly(uv);
                default:
                    return uv;
            }
        }
    }
}
