/*
 * Translates parsed presentation animation behaviours into settings on the Unity behaviour
 * components held by a DefaultBehaviourAnimation. MapToAnimationBehaviours switches on the
 * behaviour type. Motion paths go through ExPMotionPoints, which converts the stored points to
 * slide coordinates, builds a Bezier curve and hands it to a BehaviourFollowPath. Scale and
 * rotation amounts are written onto BehaviourScale or BehaviourRotate when those components exist,
 * and a warning is logged otherwise. Other types, and a null DefaultBehaviourAnimation, are
 * ignored.
 */
using CalraTo.Viewer.Presentation.Animations.Behaviours;
using SuperPowerXML.Model;
using UnityEngine;
using Vectrosity;
using static SuperPowerXML.Model.PAnimationBehavior;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace CalraTo.Viewer.Presentation.Animations
{

    public static class ExPAnimationBehavior
    {
        public static void MapToAnimationBehaviours(this PAnimationBehavior pAnimationBehaviour, Slides.Shape shape, GameObject objShape, GameObject objSlide, PShapeAnimation shapeAnimation, DefaultBehaviourAnimation defaultBehaviourAnimation, Vector2 slideSize)
        {
            if (defaultBehaviourAnimation == null)
                return;

            switch (pAnimationBehaviour.Type)
            {
                case PAnimType.msoAnimTypeMotion:
                    {
                        // A motion behaviour without points or segments leaves the animation
                        // unchanged.
                        if (pAnimationBehaviour.MotionPoints == null || pAnimationBehaviour.MotionPoints.MotionPointsSegments == null)
                            return;

                        pAnimationBehaviour.MotionPoints.MapToBehaviourAnimation(objShape, objSlide, shapeAnimation, defaultBehaviourAnimation, shape, slideSize);
                        break;
                    }
                case PAnimType.msoAnimTypeScale:
                    {
                        PVector2D scaleBy = pAnimationBehaviour.ScaleEffect.By;
                        if (scaleBy != null)
                            SetScaleByScript(defaultBehaviourAnimation.BehaviourAnimation, scaleBy);
                        break;
                    }
                case PAnimType.msoAnimTypeRotation:
                    {
                        float rotation = pAnimationBehaviour.RotationEffect.By;
                        SetRotateByScript(defaultBehaviourAnimation.BehaviourAnimation, rotation);
                        break;
                    }
            }
        }


        /// <summary>
        /// Rotation is negated and placed on Z, so a By of 90 becomes (0, 0, -90).
        /// </summary>
        private static void SetRotateByScript(BehaviourAnimation behaviourAnimation, float rotation)
        {
            if (behaviourAnimation.HasAnimationComponent<BehaviourRotate>())
                behaviourAnimation.GetAnimationComponent<BehaviourRotate>().By = new Vector3(0, 0, -rotation);
            else
                UnityEngine.Debug.LogWarning("Can't set rotateBy property. Behaviour animation: " + behaviourAnimation + " must implement IRotateBy interface.");
        }

        /// <summary>
        /// Scale arrives in percent and is stored as a factor, so (150, 50) becomes (1.5, 0.5).
        /// </summary>
        private static void SetScaleByScript(BehaviourAnimation behaviourAnimation, PVector2D pScaleBy)
        {
            Vector2 scaleBy = PowerXmlUtilities.PVectorToVector2(pScaleBy);

            if (behaviourAnimation.HasAnimationComponent<BehaviourScale>())
                behaviourAnimation.GetAnimationComponent<BehaviourScale>().ScaleByPercentage = scaleBy / 100;
            else
                UnityEngine.Debug.LogWarning("Can't set ScaleBy property. Behaviour animation: " + behaviourAnimation + " must implement IScaleBy interface.");
        }
    }

    public static class ExPMotionPoints
    {
        /// <summary>
        /// Points are converted in place at most once, guarded by AbsolutePositionsComputed,
        /// because a second conversion would scale already absolute values again.
        /// </summary>
        public static void MapToBehaviourAnimation(this PMotionPoints pMotionPoints, GameObject objShape, GameObject objSlide, PShapeAnimation shapeAnimation, DefaultBehaviourAnimation defaultBehaviourAnimation, Slides.Shape shape, Vector2 slideSize)
        {
            if (!pMotionPoints.AbsolutePositionsComputed)
            {
                ComputeAbsoluteMotionPointsPositions(pMotionPoints, shape, slideSize);
            }

            Utilities.VMLToBezier vMLToBezier = new Utilities.VMLToBezier();
            System.Collections.Generic.List<Utilities.Bezier> beziers= vMLToBezier.GetBeziersFromVML(pMotionPoints);
            if (beziers == null || beziers.Count == 0)
                return;
            // Only the first Bezier of the path is used; any later ones are ignored.
            Utilities.Bezier bezier = beziers[0];
            GenerateBeziers line = new GenerateBeziers();

            // If the curve cannot be built, the slide name is logged and the follow path is left
            // unconfigured.
            if (!line.CreateCurve(bezier.Points))
            {
                Debug.LogError(objSlide.name);
                return;
            }

            // The curve is parented under the shape's parent, so the curve and the shape share one
            // coordinate space.
            line.Curve.rectTransform.SetParent(defaultBehaviourAnimation.ParentShape.transform.parent);

            // Flattens the shape onto Z 0 while keeping its X and Y.
            objShape.transform.localPosition = new Vector3(objShape.transform.localPosition.x, objShape.transform.localPosition.y, 0);

            BehaviourFollowPath followPath = defaultBehaviourAnimation.BehaviourAnimation as BehaviourFollowPath;
            followPath.Line = line.Curve;
            followPath.Target = defaultBehaviourAnimation.ParentShape.transform;
            // Interactive animations always move relative to the shape, as do paths flagged
            // Relative.
            if (shapeAnimation.IsInteractive || pMotionPoints.Relative)
                followPath.Relative = true;

            if (pMotionPoints.Reverse)
                followPath.Reverse = true;
        }

        /// <summary>
        /// Compute absolute points position in motion points position collection
        /// </summary>
        private static void ComputeAbsoluteMotionPointsPositions(PMotionPoints motionPoints, Slides.Shape shape, Vector2 slideSize)
        {
            // Each point is read as a fraction of the slide size and offset from the shape's
            // rectangle, with Y subtracted. For example, rect (100, 200), slide 1000 x 500 and
            // point (0.1, 0.2) give (200, 100).
            var rect = shape.Rectangle;
            
            foreach (var motionPointsSegment in motionPoints.MotionPointsSegments)
            {
                foreach (var motionPoint in motionPointsSegment.MotionPoints)
                {
                    motionPoint.X = rect.x+ motionPoint.X * slideSize.x;
                    motionPoint.Y = rect.y-motionPoint.Y * slideSize.y;
                }
            }

            motionPoints.AbsolutePositionsComputed = true;
        }
    }
}
