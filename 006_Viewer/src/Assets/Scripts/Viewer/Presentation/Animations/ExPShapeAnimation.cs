/*
 * Turns one shape animation from the model into a DefaultBehaviourAnimation on the shape's object.
 * MapToBehaviourAnimations picks a behaviour type from the effect and lets a motion path in the
 * first animation behaviour replace it. It then sets the rotation pivot, direction and easing from
 * the model. The Add helpers build the wrapper, store it on the Shape component and initialise it
 * from the model, so whichever helper runs last decides what the Shape holds. Media effects go
 * through AddMediaScript, which also loads the file.
 */
using CalraTo.Viewer.Presentation.Animations.Behaviours;
using CalraTo.Viewer.Presentation.Slides;
using CalraTo.Shared;

namespace CalraTo.Viewer.Presentation.Animations
{
    using System;
    using System.IO;

    using SuperPowerXML.Model;

    using UnityEngine;

    public static class ExPShapeAnimation
    {

        /// <summary>
        /// Returns null for a null model and for the three color effects. It also returns null for
        /// media effects on non-media shapes and for path effects, unless a motion entry in
        /// AnimationBehaviours creates a BehaviourFollowPath.
        /// </summary>
        public static AnimationAbstract MapToBehaviourAnimations(this PShapeAnimation shapeAnimation, GameObject objShape, Shape shape, GameObject objSlide, Vector2 slideSize)
        {
            if (shapeAnimation == null) return null;

            DefaultBehaviourAnimation behaviour = null;

            switch (shapeAnimation.EffectType)
            {
                case AnimEffect.msoAnimEffectFly:
                    behaviour = AddDefaultBehaviour<BehaviourFly>(objShape, shapeAnimation);
                    BehaviourFly fly = (BehaviourFly)behaviour.BehaviourAnimation;

                    // The model's direction wins when EffectParameters exists; otherwise the fly
                    // behaviour's own Direction is used, and ComputeDistance turns it into a
                    // travel distance for this shape.
                    EnDirection direction = shapeAnimation.EffectParameters != null ? (EnDirection)shapeAnimation.EffectParameters.Direction : fly.Direction;
                    fly.Distance = BehaviourFlyUtils.ComputeDistance(direction, shape);
                    break;
                case AnimEffect.msoAnimEffectFlashBulb:
                    // FlashBulb, GrowShrink and Spin use the NoExit helper, which differs from
                    // AddDefaultBehaviour only in creating a DefaultBehaviourAnimationNoExit
                    // wrapper.
                    behaviour = AddDefaultBehaviourNoExit<BehaviourFlashBulb>(objShape, shapeAnimation);
                    break;
                case AnimEffect.msoAnimEffectZoom:
                    behaviour = AddDefaultBehaviour<BehaviourZoom>(objShape, shapeAnimation);
                    break;
                case AnimEffect.msoAnimEffectFadedZoom:
                    behaviour = AddDefaultBehaviour<BehaviourScaleAndFade>(objShape, shapeAnimation);
                    break;
                case AnimEffect.msoAnimEffectGrowAndTurn:
                    behaviour = AddDefaultBehaviour<BehaviourScaleAndTurn>(objShape, shapeAnimation);
                    break;
                case AnimEffect.msoAnimEffectAscend:
                    behaviour = AddDefaultBehaviour<BehaviourAscend>(objShape, shapeAnimation);
                    break;
                case AnimEffect.msoAnimEffectChangeFillColor:
                // These three effects return at once, so the motion-path, pivot, direction and
                // easing steps below are never reached for them.
                case AnimEffect.msoAnimEffectBrushOnColor:
                case AnimEffect.msoAnimEffectColorBlend:
                    Debug.LogError("MISSING ANIMATION: msoAnimEffectBrushOnColor");
                    return null;
                case AnimEffect.msoAnimEffectGrowShrink:
                    behaviour = AddDefaultBehaviourNoExit<BehaviourGrowShrink>(objShape, shapeAnimation);
                    break;
                case AnimEffect.msoAnimEffectSpin:
                    behaviour = AddDefaultBehaviourNoExit<BehaviourSpin>(objShape, shapeAnimation);
                    break;
                case AnimEffect.msoAnimEffectAppear:
                    behaviour = AddDefaultBehaviour<BehaviourAppear>(objShape, shapeAnimation);
                    // Overrides any duration copied from the model with zero.
                    behaviour.BehaviourAnimation.EffectDuration = 0;
                    break;
                case AnimEffect.msoAnimEffectMediaPlay:

                    // Only media shapes get a media behaviour; for any other shape behaviour stays
                    // null here.
                    if (shape.PShape.Type == PShapeType.msoMedia)
                    {
                        behaviour = AddMediaScript(shape.PShape, objShape, shapeAnimation);
                    }

                    break;
                case AnimEffect.msoAnimEffectWipe:
                    // Wipe, Wheel, Circle and Split also build a SpriteBlendAnimation from the
                    // shape's UVs.
                    behaviour = AddBlendAnimation<BehaviourWipe>(objShape, shapeAnimation);
                    break;
                case AnimEffect.msoAnimEffectWheel:
                    behaviour = AddBlendAnimation<BehaviourWheel>(objShape, shapeAnimation);
                    break;
                case AnimEffect.msoAnimEffectCircle:
                    behaviour = AddBlendAnimation<BehaviourCircle>(objShape, shapeAnimation);
                    break;
                case AnimEffect.msoAnimEffectSplit:
                    behaviour = AddBlendAnimation<BehaviourSplit>(objShape, shapeAnimation);
                    break;
                default:

                    // Effect values inside PathEffectRange, both ends included, get no behaviour
                    // here; only a motion entry in AnimationBehaviours below gives them
                    // BehaviourFollowPath.
                    if ((PathEffectRange.FirstAnimation <= (int)shapeAnimation.EffectType) && ((int)shapeAnimation.EffectType <= PathEffectRange.LastAnimation))
                        break;

                    // Any other unlisted effect falls back by kind: an emphasis gets Spin,
                    // everything else gets Hide.
                    if (shapeAnimation.AnimationType == AnimationType.Emphasis)
                    {
                        behaviour = AddDefaultBehaviourNoExit<BehaviourSpin>(objShape, shapeAnimation);
                    }
                    else
                    {
                        behaviour = AddDefaultBehaviour<BehaviourHide>(objShape, shapeAnimation);
                    }

                    break;
            }

            
            // Only the first animation behaviour is inspected. A motion type replaces whatever was
            // chosen above with BehaviourFollowPath, and the new wrapper also replaces the one
            // stored on the Shape. MapToAnimationBehaviours then receives the chosen wrapper,
            // which may be null.
            if (shapeAnimation.AnimationBehaviours != null && shapeAnimation.AnimationBehaviours.Count > 0)
            {
                PAnimationBehavior animationBehaviour = shapeAnimation.AnimationBehaviours[0];
                if (animationBehaviour.Type == PAnimationBehavior.PAnimType.msoAnimTypeMotion)
                    behaviour = AddDefaultBehaviourNoExit<BehaviourFollowPath>(objShape, shapeAnimation);
                animationBehaviour.MapToAnimationBehaviours(shape, objShape, objSlide, shapeAnimation, behaviour, slideSize);
            }

            if (behaviour != null)
            {
                SetCenterForRotationAnimation(behaviour.BehaviourAnimation, shape, objSlide);
                

                // Direction is applied only when the model has EffectParameters; without them each
                // behaviour keeps its own default direction.
                if (shapeAnimation.EffectParameters != null)
                {
                    SetAnimationDirection(behaviour.BehaviourAnimation, shapeAnimation.EffectParameters.Direction);
                }

                SetEasingFunction(behaviour);
            }

            return behaviour;
        }

        /// <summary>
        /// Creates the wrapper through AddDefaultBehaviour, then passes its behaviour animation,
        /// cast to T, and the shape's UVs to a new SpriteBlendAnimation. objShape must carry a
        /// Shape component.
        /// </summary>
        private static DefaultBehaviourAnimation AddBlendAnimation<T>(GameObject objShape, PShapeAnimation shapeAnimation) where T : BlendAnimationBase
        {
            DefaultBehaviourAnimation behaviour = AddDefaultBehaviour<T>(objShape, shapeAnimation);
            SpriteBlendAnimation blend = new SpriteBlendAnimation(behaviour.BehaviourAnimation as T);
            blend.SetCoordinates(objShape.GetComponent<Shape>().UVs);

            return behaviour;
        }

        /// <summary>
        /// The model's direction value is cast straight to EnDirection, so the two enums must share
        /// numeric values; behaviours without IDirectionAnimation are left untouched.
        /// </summary>
        private static void SetAnimationDirection(BehaviourAnimation behaviourAnimation, PEffectParameters.PAnimDirection direction)
        {
            if(behaviourAnimation is IDirectionAnimation)
                (behaviourAnimation as IDirectionAnimation).Direction = (EnDirection)direction;
        }

      /// <summary>
      /// Creates the wrapper and makes it the Shape component's DefaultBehaviourAnimation,
      /// replacing any earlier one. Properties are copied from the model before Init&lt;T&gt; runs
      /// with behaviour type T.
      /// </summary>
      public static DefaultBehaviourAnimation AddDefaultBehaviour<T>(GameObject go, PShapeAnimation animation) where T : BehaviourAnimation
        {
            DefaultBehaviourAnimation defaultBehaviourAnimation = new DefaultBehaviourAnimation(go);
            go.GetComponent<Shape>().DefaultBehaviourAnimation = defaultBehaviourAnimation;

            defaultBehaviourAnimation.InitAnimationProperties(animation);
            defaultBehaviourAnimation.Init<T>();

            return defaultBehaviourAnimation;
        }

        /// <summary>
        /// Follows the same steps as AddDefaultBehaviour, but with a
        /// DefaultBehaviourAnimationNoExit wrapper.
        /// </summary>
        public static DefaultBehaviourAnimation AddDefaultBehaviourNoExit<T>(GameObject go, PShapeAnimation animation) where T : BehaviourAnimation
        {
            DefaultBehaviourAnimation defaultBehaviourAnimation = new DefaultBehaviourAnimationNoExit(go);
            go.GetComponent<Shape>().DefaultBehaviourAnimation = defaultBehaviourAnimation;

            defaultBehaviourAnimation.InitAnimationProperties(animation);
            defaultBehaviourAnimation.Init<T>();

            return defaultBehaviourAnimation;
        }

        /// <summary>
        /// Places the pivot of a BehaviourRotate component, if the behaviour has one, at the
        /// model's shape center; logs and returns when the center is missing.
        /// </summary>
        public static void SetCenterForRotationAnimation(BehaviourAnimation behaviourAnimation, Shape shape, GameObject objSlide)
        {
            if (shape.PShape.Center == null)
            {
                Debug.LogError("Center property is null");
                return;
            }

            // Model Y is negated: a center of (120, 80) becomes local position (120, -80, 0).
            Vector3 center = new Vector3(shape.PShape.Center.X, -shape.PShape.Center.Y, 0);

            if (behaviourAnimation.HasAnimationComponent<BehaviourRotate>())
            {
                var behaviourRotate = behaviourAnimation.GetAnimationComponent<BehaviourRotate>();
                // The pivot is parented to the slide first so that localPosition is measured in
                // slide space. SetParent then keeps that world position while moving the pivot
                // under the shape, so the pivot moves with the shape afterwards.
                behaviourRotate.CenterOfRotation.transform.SetParent(shape.Slide.SlideGO.transform);
                behaviourRotate.CenterOfRotation.transform.localPosition = center;
                behaviourRotate.CenterOfRotation.transform.SetParent(shape.transform);
            }
        }


        /// <summary>
        /// Maps the wrapper's timing to easing. BounceEnd takes priority: it sets Elastic type and
        /// Out mode, and every ElasticEase gets the bounce intensity. Otherwise the smooth flags
        /// choose the mode only: both give InOut, start only gives In, end only gives Out. With
        /// neither flag, a RepeatCount other than 1, e.g. 3, switches the type to Linear, while 1
        /// keeps the behaviour's default easing.
        /// </summary>
        private static void SetEasingFunction(DefaultBehaviourAnimation defaultBehaviourAnimation)
        {
            BehaviourAnimation behaviourAnimation = defaultBehaviourAnimation.BehaviourAnimation;

            // Timing is read from the wrapper, not the model; with no behaviour animation there is
            // nothing to ease.
            if (behaviourAnimation == null) return;

            if (defaultBehaviourAnimation.Timing.BounceEnd)
            {
                behaviourAnimation.EasingType = EasingTypeEnum.Elastic;
                behaviourAnimation.EasingMode = EasingModeEnum.Out;
                var easingFunctions = behaviourAnimation.GetEasingFunctions();
                for (var index = 0; index < easingFunctions.Count; index++)
                {
                    if (easingFunctions[index] is ElasticEase)
                        (easingFunctions[index] as ElasticEase).Intensity = defaultBehaviourAnimation.Timing.BounceEndIntensity;
                }

            }
            else if (defaultBehaviourAnimation.Timing.SmoothStart || defaultBehaviourAnimation.Timing.SmoothEnd)
            {
                // In this branch EasingType is left unchanged.
                if (defaultBehaviourAnimation.Timing.SmoothStart && defaultBehaviourAnimation.Timing.SmoothEnd)
                {
                    behaviourAnimation.EasingMode = EasingModeEnum.InOut;
                }

                if (defaultBehaviourAnimation.Timing.SmoothStart && !defaultBehaviourAnimation.Timing.SmoothEnd)
                {
                    behaviourAnimation.EasingMode = EasingModeEnum.In;
                }

                if (!defaultBehaviourAnimation.Timing.SmoothStart && defaultBehaviourAnimation.Timing.SmoothEnd)
                {
                    behaviourAnimation.EasingMode = EasingModeEnum.Out;
                }
            }
            else
            {
                if (defaultBehaviourAnimation.Timing.RepeatCount != 1)
                {
                    behaviourAnimation.EasingType = EasingTypeEnum.Linear;
                }
            }
        }

        /// <summary>
        /// Builds a BehaviourMediaPlay for sound and movie media and loads the file; any other
        /// media type, or a missing MediaFormat, gives null.
        /// </summary>
        private static DefaultBehaviourAnimation AddMediaScript(PShape shape, GameObject objShape, PShapeAnimation animation)
        {
            
            if(shape.MediaFormat == null)
                return null;

            BehaviourMedia behaviourMedia = null;
            DefaultBehaviourAnimation defaultBehaviourAnimation = null;


            switch (shape.MediaFormat.MediaType)
            {
                case PMediaFormat.MediaTypeEnum.ppMediaTypeSound:
                    Debug.LogError("SOUND");
                    defaultBehaviourAnimation = AddDefaultBehaviour<BehaviourMediaPlay>(objShape, animation);
                    break;
                case PMediaFormat.MediaTypeEnum.ppMediaTypeMovie:
                    defaultBehaviourAnimation = AddDefaultBehaviour<BehaviourMediaPlay>(objShape, animation);
                    break;
                case PMediaFormat.MediaTypeEnum.ppMediaTypeMixed:
                    break;
                case PMediaFormat.MediaTypeEnum.ppMediaTypeUndefined:
                    break;
                case PMediaFormat.MediaTypeEnum.ppMediaTypeMedia:
                    break;
                case PMediaFormat.MediaTypeEnum.ppMediaTypeOther:
                    break;
                default:
                    break;
            }

            // The null-conditional covers media types that built no wrapper. LoadMedia gets
            // CurrentMediaPath joined with the media name, e.g. Path.Combine("media", "clip.mp4")
            // gives "media/clip.mp4" on a slash-separated platform, and also gets the bare name.
            behaviourMedia = defaultBehaviourAnimation?.BehaviourAnimation as BehaviourMedia;
            if (behaviourMedia != null)
                behaviourMedia.LoadMedia(Path.Combine(Common.CurrentMediaPath, shape.MediaFormat.MediaName), shape.MediaFormat.MediaName, false);

            return defaultBehaviourAnimation;
        }
    }
}
