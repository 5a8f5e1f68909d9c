/*
 * Builds a zoom from a scale child plus, for the center and bottom directions, a move child. The
 * direction and the Reverse flag select the targets. Inward directions double the scale, outward
 * ones shrink it to zero or half, and the reverse table swaps these roles. Center directions also
 * move to the world origin, and bottom ones set a three-unit downward offset. Targets are computed
 * from the current local scale when the direction changes or a preset is applied. Action starts
 * the children and signals completion straight away.
 */
using System;
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{
    public class BehaviourZoom : CombinedBehaviourAnimation, IDefaultBehaviour, IDirectionAnimation
    {
        private Vector3 _moveFrom = Vector3.zero;
        public Vector3 MoveFrom
        {
            get
            {
                return _moveFrom;
            }
            set
            {
                _moveFrom = value;
            }
        }

        /// <summary>
        /// Set by SetMove and read by Action to decide whether the move child runs; it keeps its
        /// previous value when a direction falls into an error branch.
        /// </summary>
        private bool _useMove = false;
        private EnDirection _direction = EnDirection.DirectionIn;
        public EnDirection Direction
        {
            get
            {
                return _direction;
            }
            set
            {
                // Reassigning the same direction does nothing, so the targets are not recomputed
                // from a scale that may have changed since.
                if (_direction == value)
                {
                    return;
                }
                _direction = value;

                // The table follows the current Reverse flag; changing Reverse afterwards does not
                // recompute the targets, whereas SetDefaultReverse does.
                if (!Reverse)
                {
                    InitAnimation();
                }
                else
                {
                    InitAnimationReverse();
                }

            }
        }

        /// <summary>
        /// No scale child is added explicitly: the first
        /// GetAnimationComponent&lt;BehaviourScale&gt; call adds it with a warning. SetDefault
        /// already runs InitAnimation, so the targets are computed twice from the same scale.
        /// </summary>
        void Awake()
        {
            SetDefault();
            InitAnimation();
        }

        public override void Action()
        {

            // Unlike the base Action, completion is raised right after the children start rather
            // than scheduled after EffectDuration, and looping is not checked.
            this.GetAnimationComponent<BehaviourScale>().Action();
            if (_useMove)
            {
                this.GetAnimationComponent<BehaviourMove>().Action();
            }

            InvokeOnCompleted();
        }

        public void SetDefault()
        {
            InitAnimation();
        }

        public void SetDefaultReverse()
        {
            Reverse = true;
            InitAnimationReverse();
        }

        /// <summary>
        /// A fixed offset of three units down, handed to the move child as By.
        /// </summary>
        private Vector3 GetBottomOfTheScreen()
        {

            return new Vector3(0f, -3f, 0f);
        }

        private void InitAnimation()
        {
            // With localScale (1, 1, 1) every In direction gives (2, 2, 2), and the Out, OutCenter
            // and OutBottom directions give (0, 0, 0).
            switch (_direction)
            {
                case EnDirection.DirectionIn:
                    this.GetAnimationComponent<BehaviourScale>().To = Target.localScale * 2;
                    break;

                case EnDirection.DirectionInCenter:
                    this.GetAnimationComponent<BehaviourScale>().To = Target.localScale * 2;
                    break;

                case EnDirection.DirectionInBottom:
                    this.GetAnimationComponent<BehaviourScale>().To = Target.localScale * 2;
                    break;


                case EnDirection.DirectionInSlightly:
                    this.GetAnimationComponent<BehaviourScale>().To = Target.localScale * 2;
                    break;

                case EnDirection.DirectionOut:
                    this.GetAnimationComponent<BehaviourScale>().To = Vector3.zero;
                    break;

                case EnDirection.DirectionOutCenter:
                    this.GetAnimationComponent<BehaviourScale>().To = Vector3.zero;
                    break;

                case EnDirection.DirectionOutBottom:
                    this.GetAnimationComponent<BehaviourScale>().To = Vector3.zero;
                    break;

                case EnDirection.DirectionOutSlightly:
                    // Only OutSlightly halves instead of collapsing to zero, for example (1, 1, 1)
                    // becomes (0.5, 0.5, 0.5).
                    this.GetAnimationComponent<BehaviourScale>().To = Target.localScale * 0.5f;
                    break;

                // An unsupported direction logs and returns before SetMove, leaving the previous
                // scale and move targets in place.
                default:
                    Debug.LogError("Animation direction: " + _direction.ToString() + " is not supported");
                    return;
            }

            SetMove();
        }

        private void InitAnimationReverse()
        {
            // Mirror of InitAnimation: the In directions shrink to zero and the Out directions
            // double.
            switch (_direction)
            {
                case EnDirection.DirectionIn:
                    this.GetAnimationComponent<BehaviourScale>().To = Vector3.zero;
                    break;

                case EnDirection.DirectionInCenter:
                    this.GetAnimationComponent<BehaviourScale>().To = Vector3.zero;
                    break;

                case EnDirection.DirectionInBottom:
                    this.GetAnimationComponent<BehaviourScale>().To = Vector3.zero;
                    break;

                case EnDirection.DirectionInSlightly:
                    // Both callers reach this only with Reverse already true, so the target
                    // becomes half the current scale.
                    if (Reverse)
                    {
                        this.GetAnimationComponent<BehaviourScale>().To = Target.localScale * 0.5f;
                    }

                    break;


                case EnDirection.DirectionOut:
                    this.GetAnimationComponent<BehaviourScale>().To = Target.localScale * 2;
                    break;

                case EnDirection.DirectionOutCenter:
                    this.GetAnimationComponent<BehaviourScale>().To = Target.localScale * 2;
                    break;

                case EnDirection.DirectionOutBottom:
                    this.GetAnimationComponent<BehaviourScale>().To = Target.localScale * 2;
                    break;

                case EnDirection.DirectionOutSlightly:
                    this.GetAnimationComponent<BehaviourScale>().To = Target.localScale * 2;
                    break;

                default:
                    Debug.LogError("Animation direction: " + _direction.ToString() + " is not supported");
                    return;
            }

            SetMove();
        }

        private void SetMove()
        {
            // The move child is added on first use even for directions that do not move; it then
            // exists but Action skips it while _useMove is false.
            if (!HasAnimationComponent<BehaviourMove>())
            {
                this.AddAnimationComponent<BehaviourMove>();
            }

            switch (_direction)
            {
                case EnDirection.DirectionInCenter:
                case EnDirection.DirectionOutCenter:
                    if (Target.parent != null)
                    {
                        // InverseTransformPoint expresses the world origin in the parent's space,
                        // so the target is sent to the world origin; without a parent the origin
                        // is used as is.
                        this.GetAnimationComponent<BehaviourMove>().To = Target.parent.InverseTransformPoint(Vector3.zero);
                    }
                    else
                    {
                        this.GetAnimationComponent<BehaviourMove>().To = Vector3.zero;
                    }
                    _useMove = true;
                    break;

                case EnDirection.DirectionInBottom:
                case EnDirection.DirectionOutBottom:
                    // Bottom directions set By, not To, to the fixed (0, -3, 0) offset.
                    this.GetAnimationComponent<BehaviourMove>().By = GetBottomOfTheScreen();
                    _useMove = true;
                    break;

                default:
                    _useMove = false;
                    break;

            }
        }





    }



}
