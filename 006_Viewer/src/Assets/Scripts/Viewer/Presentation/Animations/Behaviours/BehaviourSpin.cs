/*
 * Spins relative to the current orientation by recapturing the rotation as Initial on awake, in
 * both default setups and before each action.
 */
using System;
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{
    public class BehaviourSpin : BehaviourRotate, IDefaultBehaviour
    {
        private void Awake()
        {
            SetDefault();
        }

        public override void Action()
        {
            SetInitial();
            base.Action();
        }

        public  void SetDefault()
        {
            SetInitial();
        }

        public  void SetDefaultReverse()
        {
            SetInitial();
        }
    }
}
