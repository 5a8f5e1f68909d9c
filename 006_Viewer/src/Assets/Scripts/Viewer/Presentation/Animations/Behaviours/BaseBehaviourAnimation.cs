/*
 * Drives a per-frame tween of a value of type T between a captured Initial value and a From, To or
 * By setting; the subclass reads the start value (GetInitial) and applies each computed value
 * (Tween). Setting From, To or By chooses which of TweenFrom, TweenTo or TweenBy the delegate
 * runs, and Action does nothing until one of them is set. Play enables the component and runs one
 * Update at once. Update advances CurrentTime and feeds the delegate; at each end of the duration
 * it counts repetitions, flips direction in PingPong mode and calls Stop when done. Pause keeps
 * CurrentTime, so a later Play resumes from there.
 */
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{
    public abstract class BaseBehaviourAnimation<T> : BehaviourAnimation
    {
        /// <summary>
        /// Null until From, To or By is assigned; Action tests it to skip playing.
        /// </summary>
        private DelCurrentTween CurrentTween;

        protected abstract void Tween(T p);

        #region Initial
        public abstract T GetInitial();

        private bool _isInitialSet;
        [SerializeField]
        private T _initial;

        /// <summary>
        /// Captures GetInitial() lazily on first read, so the start value is whatever the target
        /// holds at that moment, unless Initial was assigned first.
        /// </summary>
        public T Initial
        {
            get
            {
                if (!_isInitialSet)
                {
                    _initial = GetInitial();
                    _isInitialSet = true;
                }

                return _initial;
            }
            set
            {
                _initial = value;
                _isInitialSet = true;
            }
        }

        #endregion

        #region Tween Param

        [SerializeField]
        private T _from;

        /// <summary>
        /// Each of From, To and By clears the other two to default and switches the delegate, so
        /// only the last one assigned takes effect.
        /// </summary>
        public T From
        {
            get => _from;
            set
            {
                _from = value;
                _to = default;
                _by = default;
                CurrentTween = TweenFrom;
            }
        }

        [SerializeField]
        private T _to;

        public T To
        {
            get => _to;
            set
            {
                _to = value;
                _from = default;
                _by = default;
                CurrentTween = TweenTo;
            }
        }

        [SerializeField]
        private T _by;

        public T By
        {
            get => _by;
            set
            {
                _by = value;
                _from = default;
                _to = default;
                CurrentTween = TweenBy;
            }
        }

        private IBaseAnimationType<T> _type;

        /// <summary>
        /// Resolved once from the factory and cached; it supplies the Tween and Sub arithmetic for
        /// T.
        /// </summary>
        public IBaseAnimationType<T> Type
        {
            get
            {
                if (_type == null)
                {
                    _type = BaseAnimationTypeFactory.GetBaseAnimationType<T>();
                }

                return _type;
            }
        }
        #endregion

        public bool Paused;

        private bool _isPlaying;
        /// <summary>
        /// Also toggles the component's enabled flag, so Unity calls Update only while playing.
        /// </summary>
        private bool IsPlaying
        {
            get => _isPlaying;
            set
            {
                _isPlaying = value;
                enabled = value;
            }
        }

        public float CurrentTime;
        private int _currentRepetition;
        private bool _evenIteration;
        private float _effectDuration;

        void Update()
        {
            if (!_isPlaying)
                return;

            // Example with duration 1 and deltaTime 0.3: at CurrentTime 0.9 the next step would
            // pass 1.2, so time is clamped to 1 and the final value is applied instead of skipped.
            if (CurrentTime + Time.deltaTime > _effectDuration)
            {
                // If we are going to skip any frame, set time to the last tween
                CurrentTime = _effectDuration;
            }

            if (!Reverse)
            {
                CurrentTween(CurrentTime);
            }
            else
            {
                // Reverse feeds time counted down from the duration, e.g. CurrentTime 0.3 of 1
                // gives 0.7.
                CurrentTween(_effectDuration - CurrentTime);
            }

            CurrentTime += Time.deltaTime;

            if (CurrentTime > _effectDuration)
            {
                switch (PlayMode)
                {
                    case EnPlayMode.Normal:
                        if (!Loop)
                        {
                            _currentRepetition++;
                            if (_currentRepetition >= Repetitions)
                            {
                                Stop();
                            }
                        }
                        break;
                    case EnPlayMode.PingPong:
                        Reverse = !Reverse;

                        // _evenIteration is false after the first leg and true after the second,
                        // so a repetition is counted only after a full there-and-back pair.
                        if (_evenIteration && !Loop)
                        {
                            _currentRepetition++;
                            if (_currentRepetition >= Repetitions)
                            {
                                Stop();
                            }
                        }
                        break;
                    default:
                        break;
                }

                // The reset comes after Stop, whose early return needs a non-zero CurrentTime;
                // that holds here because time has just exceeded the positive duration.
                CurrentTime = 0;
                _evenIteration = !_evenIteration;
            }
        }

        public override void Action()
        {
            if (CurrentTween == null)
            {
                return;
            }

            Play();
        }

        public override void Play()
        {
            if (IsPlaying)
            {
                return;
            }

            // A resumed play keeps the duration computed when it first started.
            if (!Paused)
            {
                _effectDuration = EffectDuration;

                // In the PingPong mode the duraation of each way is not the same of a normal animation
                if (PlayMode == EnPlayMode.PingPong)
                {
                    // Each PingPong leg takes half of EffectDuration, e.g. 2 seconds gives 1
                    // second out and 1 second back.
                    _effectDuration /= 2;
                }
            }

            Paused = false;
            IsPlaying = true;
            // Applies the value for the current time in this same frame instead of waiting for
            // Unity's next Update.
            Update();
        }

        public override void Stop()
        {
            // A stop before any time has elapsed returns without raising completion.
            if (CurrentTime == 0)
            {
                return;
            }

            IsPlaying = false;
            CurrentTime = 0;
            // Completion is raised before the repetition counter is reset.
            ActionCompleted();
            _currentRepetition = 0;
        }

        public override void Pause()
        {
            IsPlaying = false;
            Paused = true;
        }

        private delegate void DelCurrentTween(float t);

        protected void TweenFrom(float t)
        {
            // Passes From as the start and Initial minus From as the change, e.g. From 0 and
            // Initial 1 pass 0 and 1.
            T value = Type.Tween(t, From, Type.Sub(Initial, From), EasingFunction, _effectDuration);
            Tween(value);

        }
        protected void TweenBy(float t)
        {
            // Passes Initial as the start and By unchanged as the change.
            T value = Type.Tween(t, Initial, By, EasingFunction, _effectDuration);
            Tween(value);
        }
        protected void TweenTo(float t)
        {
            // Passes Initial as the start and To minus Initial as the change, e.g. Initial 2 and
            // To 5 pass 2 and 3.
            T value = Type.Tween(t, Initial, Type.Sub(To, Initial), EasingFunction, _effectDuration);
            Tween(value);
        }

        /// <summary>
        /// Jump to the end of the tween with out any fade.
        /// </summary>
        public override void Complete()
        {
            gameObject.SetActive(true);
            enabled = true;
            // Recaptures the start value from the target only when not already mid-play.
            if (!IsPlaying)
            {
                SetInitial();
            }
            _effectDuration = EffectDuration;
            // With time at the full duration, the next Update (run at once when Play starts fresh)
            // applies the end value and then handles the repetition.
            CurrentTime = _effectDuration;
            Action();
        }

        /// <summary>
        /// Tweens to Initial.
        /// </summary>
        public void SetToInitial()
        {
            Tween(Initial);
        }

        /// <summary>
        /// Get initial value
        /// </summary>
        public void SetInitial()
        {
            Initial = GetInitial();
        }

        /// <summary>
        /// Tweens to value
        /// </summary>
        public void SetTo(T value)
        {
            // Also records the value as Initial, so later tweens start from it.
            Initial = value;
            Tween(value);
        }

        /// <summary>
        ///  Set initial if hasn't been done yet
        /// </summary>
        public void SetInitialOnce()
        {
            // Unlike SetInitial, this keeps an Initial that was already captured or assigned.
            if (!_isInitialSet)
            {
                Initial = GetInitial();
            }
        }
    }
}
