/*
 * Computes how far a shape must fly in a given direction, from the slide size held by the
 * presentation controls and the shape's local position and rectangle.
 */
using CalraTo.Viewer.Presentation.Behaviours;
using CalraTo.Viewer.Presentation.Slides;
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{
    public class BehaviourFlyUtils
    {
        /// <summary>
        /// Read through the singleton on every access.
        /// </summary>
        private static Vector2 SlideSize => PresentationControlsBehaviour.Instance.SlideManager.SlideSize;

        /// <summary>
        /// Compute a minimal distance that will take the shape off screen depending on his position.
        /// </summary>
        public static float ComputeDistance(EnDirection direction, Shape shape)
        {
            Vector2 centerOfShape;
            Vector2 _shapePosition = shape.transform.localPosition;
            // The local position is offset by half the slide size, e.g. a 1920 by 1080 slide and
            // position (0, 0) give (960, 540).
            centerOfShape.x = SlideSize.x / 2 + _shapePosition.x;
            centerOfShape.y = SlideSize.y / 2 + _shapePosition.y;
            // Half the rectangle's diagonal, e.g. 300 by 400 gives 250.
            float _distanceFromCenterToOuterConner = shape.Rectangle.size.magnitude / 2;

            switch (direction)
            {
                case EnDirection.DirectionUp:
                    // With center y 540 and height 200, this gives 640.
                    return centerOfShape.y + shape.Rectangle.height / 2;
                case EnDirection.DirectionDown:
                    return SlideSize.y - centerOfShape.y + shape.Rectangle.height / 2;
                case EnDirection.DirectionDownRight:
                    // The diagonal cases combine slide and position magnitudes with the
                    // half-diagonal instead of per-axis sums.
                    return SlideSize.magnitude - _shapePosition.magnitude + _distanceFromCenterToOuterConner;
                case EnDirection.DirectionDownLeft:
                    return SlideSize.y - _shapePosition.magnitude + _distanceFromCenterToOuterConner;
                case EnDirection.DirectionUpRight:
                    return SlideSize.x - _shapePosition.magnitude + _distanceFromCenterToOuterConner;
                case EnDirection.DirectionUpLeft:
                    return _shapePosition.magnitude + _distanceFromCenterToOuterConner;
                case EnDirection.DirectionLeft:
                    return centerOfShape.x + shape.Rectangle.width / 2;
                case EnDirection.DirectionRight:
                    // Width 300 at center x 960 on a 1920-wide slide gives 2730.
                    return SlideSize.x + centerOfShape.x - shape.Rectangle.width / 2;
                default:
                    // Any other direction uses the full slide diagonal.
                    return SlideSize.magnitude;

            }
        }
    }
}
