/*
 * Scales from whatever size the target has when each action starts, recapturing that size as
 * Initial before playing; both default setups change nothing.
 */
using System;
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{
    public class BehaviourGrowShrink : BehaviourScale, IDefaultBehaviour
    {
        public override void Action()
        {
            SetInitial();
            base.Action();
        }

        public void SetDefault()
        {

        }

        public void SetDefaultReverse()
        {

        }
    }
}
