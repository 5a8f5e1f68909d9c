/*
 * Adds a rotation to the scale-and-fade setup: by default it turns to 90 degrees on z while
 * shrinking and fading, and in reverse it starts turned by -90 and turns back to 0 while growing.
 */
using System;
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{
    /// <summary>
    /// Scale an image 0-100 + hide + rotate
    /// </summary>
    internal class BehaviourScaleAndTurn : BehaviourScaleAndFade, IDefaultBehaviour
    {
        protected override void Awake()
        {
            base.Awake();
            AddAnimationComponent<BehaviourRotate>();
            // Runs again once the rotation exists, so its default is applied.
            SetDefault();
        }

        public override void Action()
        {
            base.Action();
        }

        public override void SetDefault()
        {
            base.SetDefault();
            BehaviourRotate rotate = GetAnimationComponent<BehaviourRotate>();
            rotate.To = new Vector3(0, 0, 90);
            rotate.SetToInitial();
        }

        public override void SetDefaultReverse()
        {
            base.SetDefaultReverse();
            // Turns the target itself so its orientation matches the -90 start value.
            Target.transform.Rotate(0f, 0f, -90f);
            GetAnimationComponent<BehaviourRotate>().Initial = new Vector3(0, 0, -90);
            GetAnimationComponent<BehaviourRotate>().To = new Vector3(0, 0, 0);
        }
    }
}
