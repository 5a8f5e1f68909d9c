/*
 * Base for a single shape animation: it reads timing data through a PShapeAnimation, finds the
 * Shape and BoxCollider on its GameObject on first use, and schedules the concrete DoEffect
 * through coroutines on the PresentationControlsBehaviour singleton. ShapeAnimation must be set,
 * usually by InitAnimationProperties, before Timing, Duration, AnimationOrder, AfterEffect or
 * TriggerAnimation are used, because they all read through it. TriggerAnimation starts a delayed
 * coroutine tracked by a Guid. CallLater removes that entry once the effect runs, and Stop cancels
 * whatever is still pending. Subclasses call EffectCompleted to raise OnEffectCompleted, which
 * AnimationsTimeline listens to when chaining effects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CalraTo.Viewer.Presentation.Animations.Behaviours;
using CalraTo.Viewer.Presentation.Behaviours;
using CalraTo.Viewer.Presentation.Slides;
using SuperPowerXML.Model;
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Animations
{
    public abstract class AnimationAbstract
    {
        public bool HideShape;
        private Shape _parrentShape;
        private BoxCollider _boxCollider;
        protected GameObject m_GameObject { get; set; }

        public AnimationAbstract (GameObject gameObject)
        {
            m_GameObject = gameObject;
            m_RunningCoroutines = new Dictionary<Guid, Coroutine>();
        }

        public event EventHandler<System.EventArgs> OnEffectCompleted;

        /// <summary>
        /// Looks up the Shape component once and caches it; while the lookup keeps returning null,
        /// it is tried again on every read.
        /// </summary>
        public Shape ParentShape
        {
            get
            {
                if (m_GameObject == null)
                    UnityEngine.Debug.LogError("GameObject is null. WTF?!");

                if (_parrentShape == null)
                    _parrentShape = m_GameObject.GetComponent<Shape>();

                return _parrentShape;
            }
        }

        /// <summary>
        /// Taken from the parent Shape's GameObject rather than read from m_GameObject directly,
        /// and cached the same way as ParentShape.
        /// </summary>
        public BoxCollider Collider
        {
            get
            {
                if (_boxCollider == null)
                    _boxCollider = ParentShape.GetComponent<BoxCollider>();

                return _boxCollider;
            }
        }

        public Vector3 Position { get; set; }

        /// <summary>
        /// Do effect of animation
        /// </summary>
        public abstract void DoEffect();

        public abstract void InitShape();

        public PShapeAnimation ShapeAnimation { get; set; }
     
        public PTiming Timing { get { return ShapeAnimation.Timing; } }
        
        public int AnimationOrder { get { return ShapeAnimation.AnimationOrder; } }

        public PAfterEffect AfterEffect { get { return ShapeAnimation.AfterEffect; } }

        public float Duration
        {
            get
            {
                return Timing.Duration;
            }
            private set
            {
                Timing.Duration = value;
            }
        }

        /// <summary>
        /// Normalises the repeat count. With no Timing the result is 1, any negative value becomes
        /// -1, and zero or positive values pass through, so -3 becomes -1 and 2 stays 2. Callers
        /// treat results of zero or below as looping.
        /// </summary>
        public int RepeatCount 
        { 
            get 
            {
                if (Timing != null)
                {
                    if (Timing.RepeatCount < 0)
                        return -1;
                    else
                        return Timing.RepeatCount;
                }
                else
                    return 1;
            } 
        }

        public void InitAnimationProperties(PShapeAnimation animation)
        {
            ShapeAnimation = animation;
        }

        /// <summary>
        /// The subclass's DoComplete runs first, and only then is the shape flagged as finished.
        /// </summary>
        public void Complete()
        {
            DoComplete();
            if (ParentShape != null)
                ParentShape.AnimationDone = true;
        }

        public abstract void DoComplete();

        /// <summary>
        /// Pending delayed DoEffect coroutines, keyed by the Guid created in TriggerAnimation. An
        /// entry leaves when its effect runs or when Stop clears the dictionary.
        /// </summary>
        private Dictionary<Guid, Coroutine> m_RunningCoroutines { get; set; }


        /// <summary>
        /// Schedules DoEffect after Timing.TriggerDelayTime seconds instead of running it now. The
        /// shape is marked done as soon as the coroutine is queued, not when the effect ends.
        /// Exceptions thrown while scheduling are caught and ignored.
        /// </summary>
        public void TriggerAnimation()
        {
            try
            {
                Guid guid = Guid.NewGuid();
                m_RunningCoroutines.Add(guid, Singleton<PresentationControlsBehaviour>.Instance.StartCoroutine(
               CallLater(() => DoEffect(), Timing.TriggerDelayTime, guid)));
                if (ParentShape != null)
                    ParentShape.AnimationDone = true;
            }
            catch { }
        }

        /// <summary>
        /// Copies this animation's duration and repeat settings into a behaviour component that has
        /// no automatic trigger, so only the timeline starts it. A RepeatCount of 0 or -1 turns on
        /// Loop, while 3 sets Repetitions to 3.
        /// </summary>
        protected void InitBehaviourAnimation(BehaviourAnimation animation)
        {
            animation.Trigger = Triggers.None;
            animation.EffectDuration = this.Duration;
            animation.DestroyScript = false;

            if (RepeatCount <= 0)
                animation.Loop = true;
            else
                animation.Repetitions = RepeatCount;
        }

        /// <summary>
        /// Subclasses call this when their effect finishes, so listeners such as AnimationsTimeline
        /// can continue the sequence.
        /// </summary>
        public void EffectCompleted()
        {
            if (OnEffectCompleted != null)
                OnEffectCompleted(this, new EventArgs());
        }

        public virtual void Stop()
        {
            // ToList supplies ForEach here. Every pending coroutine is stopped before the
            // dictionary is emptied, so a stopped trigger never reaches DoEffect.
            m_RunningCoroutines.Values.ToList().ForEach((x) =>
            {
                Singleton<PresentationControlsBehaviour>.Instance.StopCoroutine(x);              
            });
            m_RunningCoroutines.Clear();
        }

        /// <summary>
        /// Coroutine body behind TriggerAnimation. It waits for the delay, invokes the action, and
        /// removes the Guid entry only after the action returns without throwing. A default Guid
        /// skips the removal.
        /// </summary>
        private IEnumerator CallLater(Action action, float delay,Guid guid = default)
        {
            yield return new WaitForSeconds(delay);
            try
            {
                action?.Invoke();
                if(guid != default)
                    m_RunningCoroutines.Remove(guid);
            }
            catch { }
        }
    }
}
