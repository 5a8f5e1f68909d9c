/*
 * Tweens the target's local scale from its current value toward To, which can instead be derived
 * from ScaleByPercentage when the action starts.
 */
using System;
using CalraTo.Viewer.Presentation.Behaviours;
using UnityEngine;


namespace CalraTo.Viewer.Presentation.Animations.Behaviours

{
    public class BehaviourScale : BaseBehaviourAnimation<Vector3>
    {
        #region Variables Declaration

        /// <summary>
        /// Each axis is a multiplier on the current scale, not a percentage: localScale (2, 2, 1)
        /// with (0.5, 0.5, 1) gives a target of (1, 1, 1). When it is left at zero, To is used
        /// unchanged.
        /// </summary>
        public Vector3 ScaleByPercentage = Vector3.zero;
        #endregion

        #region PrivateRegion

        /// <summary>
        /// To is computed from the scale at the moment Action runs, so running it again compounds
        /// the factor.
        /// </summary>
        public override void Action()
        {

            if (ScaleByPercentage != Vector3.zero)
            {

                Vector3 to;
                to.x = Target.transform.localScale.x * ScaleByPercentage.x;
                to.y = Target.transform.localScale.y * ScaleByPercentage.y;
                to.z = Target.transform.localScale.z * ScaleByPercentage.z;

                To = to;
            }
            base.Action();
        }

        public override Vector3 GetInitial()
        {

            return Target.transform.localScale;
        }

        protected override void Tween(Vector3 p)
        {

            Target.transform.localScale = p;

        }

        #endregion




    }
}
