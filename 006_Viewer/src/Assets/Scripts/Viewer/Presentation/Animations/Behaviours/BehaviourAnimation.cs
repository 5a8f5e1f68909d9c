/*
 * Holds the settings and completion handling shared by the behaviour animations: repetitions,
 * looping, Normal or PingPong play mode, reverse direction, the target transform and whether it is
 * addressed in local or world space, the duration and the easing function. Subclasses implement
 * Play, Stop, Pause and Complete and call ActionCompleted when done; it raises OnActionCompleted,
 * optionally deactivates the target or destroys the script, then runs DoActionOnComplete. Reverse
 * and EasingMode stay linked: changing either rewrites the easing function's mode through
 * SetReverseEasingMode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{
    public abstract class BehaviourAnimation : BaseBehaviour
    {
        public enum EnPlayMode
        {
            Normal,
            PingPong
        }

        /// <summary>
        /// The EffectDuration setter substitutes this for any value of zero or less, keeping the
        /// duration positive.
        /// </summary>
        public const float EPSILON = 0.0000000001f;

        public event EventHandler<EventArgs> OnActionCompleted;

        [SerializeField]
        protected int _repetitions = 1;

        public virtual int Repetitions
        {
            get => _repetitions;
            set => _repetitions = value;
        }

        /// <summary>
        /// Not serialized, unlike the other play settings, so it is set only from code.
        /// </summary>
        protected bool _loop;

        public virtual bool Loop
        {
            get => _loop;
            set => _loop = value;
        }

        [SerializeField]
        protected EnPlayMode _playMode;

        public virtual EnPlayMode PlayMode
        {
            get => _playMode;
            set => _playMode = value;
        }

        [SerializeField]
        private bool _reverse = false;

        public virtual bool Reverse
        {
            get => _reverse;
            set
            {
                _reverse = value;
                SetReverseEasingMode();
            }
        }

        [SerializeField]
        private bool _isLocal = true;

        private Transform _targetTransform;

        /// <summary>
        /// Cached on first read from Target.
        /// </summary>
        public Transform TargetTransform
        {
            get
            {
                if (_targetTransform == null)
                {
                    _targetTransform = Target.transform;
                }

                return _targetTransform;
            }
        }

        /// <summary>
        /// Reads and writes localPosition or world position depending on IsLocal.
        /// </summary>
        public Vector3 TargetPosition
        {
            get
            {
                if (IsLocal)
                {
                    return TargetTransform.localPosition;
                }
                else
                {
                    return TargetTransform.position;
                }
            }

            set
            {
                if (IsLocal)
                {
                    TargetTransform.localPosition = value;
                }
                else
                {
                    TargetTransform.position = value;
                }
            }
        }

        /// <summary>
        /// Works in Euler angles; Unity reports them in 0 to 360, so a rotation set to (0, 0, -90)
        /// reads back as (0, 0, 270).
        /// </summary>
        public Vector3 TargetRotation
        {
            get
            {
                if (IsLocal)
                {
                    return TargetTransform.localRotation.eulerAngles;
                }
                else
                {
                    return TargetTransform.rotation.eulerAngles;
                }
            }

            set
            {
                if (IsLocal)
                {
                    TargetTransform.localRotation = Quaternion.Euler(value);
                }
                else
                {
                    TargetTransform.rotation = Quaternion.Euler(value);
                }
            }
        }

        [SerializeField]
        private bool _disable;

        public bool Disable
        {
            get => _disable;
            set => _disable = value;
        }

        [SerializeField]
        private bool _destroyScript;

        public bool DestroyScript
        {
            get => _destroyScript;
            set => _destroyScript = value;
        }

        public Action DoActionOnComplete { get; set; }

        public bool IsLocal
        {
            get => _isLocal;
            set => _isLocal = value;
        }

        #region Target
        [SerializeField]
        private Transform _target;

        /**
         * Game object to be animated.
         */
        public Transform Target
        {
            // Falls back to this component's own transform when none is assigned.
            get
            {
                if (_target == null)
                {
                    _target = transform;
                }

                return _target;
            }
            set => _target = value;
        }
        #endregion

        #region EffectDuration

        private float _effectDuration = 1;

        public virtual float EffectDuration
        {
            get => _effectDuration;
            set
            {
                _effectDuration = value;
                // E.g. 0 or -1 becomes EPSILON.
                if (_effectDuration <= 0)
                {
                    _effectDuration = EPSILON;
                }
            }
        }

        #endregion

        #region EasingFunction
        protected IEasingFunction _easingFunction;

        protected IEasingFunction EasingFunction
        {
            // Built from the current type and mode on first use.
            get
            {
                if (_easingFunction == null)
                {
                    _easingFunction = EasingFunctionFactory.GetEasingFunction(EasingType, EasingMode);
                }

                return _easingFunction;
            }
            set => _easingFunction = value;
        }

        [SerializeField]
        protected EasingTypeEnum _easingType;

        public virtual EasingTypeEnum EasingType
        {
            get => _easingType;
            set
            {
                _easingType = value;
                // Rebuilds the function from the stored type and mode, without reapplying the
                // Reverse adjustment.
                _easingFunction = EasingFunctionFactory.GetEasingFunction(EasingType, EasingMode);
            }
        }

        [SerializeField]
        protected EasingModeEnum _easingMode = EasingModeEnum.Out;

        public virtual EasingModeEnum EasingMode
        {
            get => _easingMode;
            set
            {
                _easingMode = value;
                // Set on the function first; SetReverseEasingMode may then override it when
                // Reverse is on.
                EasingFunction.EasingMode = value;
                SetReverseEasingMode();
            }
        }
        #endregion


        public override void Action()
        {
            Play();
        }

        public abstract void Play();

        public abstract void Stop();

        public abstract void Pause();

        public abstract void Complete();

        protected void InvokeOnCompleted()
        {
            // Schedules ActionCompleted by name through Unity's Invoke, to run after
            // EffectDuration seconds.
            Invoke("ActionCompleted", EffectDuration);
        }

        protected void ActionCompleted()
        {
            // Listeners run first, then deactivation, destruction and finally the callback; Unity
            // delays Destroy to the end of the frame, so the callback still runs.
            OnActionCompleted?.Invoke(this, new EventArgs());

            if (Disable)
            {
                Target.gameObject.SetActive(false);
            }

            if (DestroyScript)
            {
                OnDestroyScript();
            }

            DoActionOnComplete?.Invoke();
        }

        public virtual void OnDestroyScript()
        {
            Destroy(this);
        }

        /// <summary>
        /// Method that return if the BehaviourAnimation is the output type
        /// </summary>
        public bool HasAnimationComponent<T>() where T : BehaviourAnimation
        {
            // Tests only this component's own type, not other components on the GameObject.
            if (this is T)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Method that return the component of the BehaviourAnimation if is the output type
        /// </summary>
        public T GetAnimationComponent<T>() where T : BehaviourAnimation
        {
            if (this is T)
            {
                return this as T;
            }
            // Returns null when this component is not a T.
            return null;
        }

        /// <summary>
        /// Method that destroy the component of the BehaviourAnimation if is the output type
        /// </summary>
        public void RemoveAnimationComponent<T>() where T : BehaviourAnimation
        {
            if (HasAnimationComponent<T>())
            {
                OnDestroyScript();
            }
        }

        public virtual List<IEasingFunction> GetEasingFunctions()
        {
            // Returns a single-element list holding this animation's easing function.
            return new List<IEasingFunction>() { EasingFunction };
        }

        private void SetReverseEasingMode()
        {
            // With Reverse on, Out becomes In and InOutBackward becomes Out; other modes stay as
            // already set on the function. The second check reads the stored EasingMode, so
            // InOutBackward does not fall through to In.
            if (Reverse)
            {
                if (EasingMode == EasingModeEnum.InOutBackward)
                {
                    EasingFunction.EasingMode = EasingModeEnum.Out;
                }

                if (EasingMode == EasingModeEnum.Out)
                {
                    EasingFunction.EasingMode = EasingModeEnum.In;
                }
            }
            else
            {
                // Turning Reverse off restores the stored mode.
                EasingFunction.EasingMode = EasingMode;
            }
        }
    }
}
