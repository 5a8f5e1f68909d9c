/*
 * Sequences a slide's shape animations by AnimationOrder, using SortedStateList's current-position
 * methods. Each DoObjectAnimation call triggers the current animation and then advances. A
 * with-previous successor is started at once by recursion, and an after-previous successor waits
 * for the longest animation in the preceding with-previous group to raise OnEffectCompleted. Any
 * other trigger type waits for the next call. CompleteNextAnimation and CompleteTimeline walk the
 * same list but finish effects immediately. OnAllAnimationsCompleted fires when the last animation
 * completes, and Rewind returns to the start and restores the shapes so the sequence can be
 * replayed.
 */
using System;
using System.Linq;
using CalraTo.Utilities;
using CalraTo.Viewer.Presentation.Animations.Behaviours;
using CalraTo.Viewer.Presentation.Slides;
using SuperPowerXML.Model;
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Animations
{
    public class AnimationsTimeline : MonoBehaviour
    {
        private bool _areObjectEffectsDone;
        /// <summary>
        /// An empty timeline always reports done and overwrites any stored false, so callers never
        /// wait on a slide that has no animations.
        /// </summary>
        public bool AreObjectEffectsDone
        {
            get
            {
                if (Animations.Count == 0)
                {
                    _areObjectEffectsDone = true;
                }

                return _areObjectEffectsDone;
            }
            set
            {
                _areObjectEffectsDone = value;
            }
        }
        private SortedStateList<int, AnimationAbstract> _animations;
        public SortedStateList<int, AnimationAbstract> Animations
        {
            get
            {
                if (_animations == null)
                    _animations = new SortedStateList<int, AnimationAbstract>();

                return _animations;
            }
        }

        /// <summary>
        /// Add animation to animations timeline.
        /// </summary>
        public void AddAnimation(AnimationAbstract animation)
        {
            // Animations that share an AnimationOrder replace one another, so only the last one
            // added under that order is played.
            if (Animations.ContainsKey(animation.AnimationOrder))
            {
                Animations[animation.AnimationOrder] = animation;
            }
            else
            {
                Animations.Add(animation.AnimationOrder, animation);
            }
        }

        public event EventHandler<EventArgs> OnAllAnimationsCompleted;

        /// <summary>
        /// When false, Rewind returns immediately and the timeline keeps its position and shape
        /// state.
        /// </summary>
        public bool Rewindable = true;
        /// <summary>
        /// Moves back to the start of timelineanimation.
        /// </summary>
        public void Rewind(bool reinit = false)
        {
            if (!Rewindable)
                return;

            // The position is reset to the first animation before the shapes are restored, so the
            // next DoObjectAnimation starts from the beginning.
            Animations.SetFirst();

            AreObjectEffectsDone = false;
            var anims = Animations.Values;

            for (int i = 0; i < anims.Count; i++)
            {
                if (anims[i] is DefaultBehaviourAnimation)
                {
                    var defAnim = anims[i] as DefaultBehaviourAnimation;
                    // Media behaviours are left untouched. Every other default behaviour stops all
                    // timeline animations and optionally rebuilds its shape. It is then set to
                    // full opacity unless it is a hide behaviour, and it gets its default
                    // behaviour reapplied when it implements IDefaultBehaviour.
                    if (!(defAnim.BehaviourAnimation is BehaviourMedia))
                    {
                        StopAnimations();
                        if (reinit)
                            defAnim.ReInitShape();

                        if(!(defAnim.BehaviourAnimation is BehaviourHide))
                            defAnim.SetAlphaToOne();

                        if (defAnim.BehaviourAnimation is IDefaultBehaviour)
                            defAnim.SetDefaultBehaviour(defAnim.BehaviourAnimation as IDefaultBehaviour);
                    }
                }
            }
        }

        /// <summary>
        /// Does the first animation after a click.
        /// </summary>
        /// <returns>Returns true if there is another animation.</returns>
        public bool DoObjectAnimation()
        {

            // An empty or finished timeline returns false and keeps the done flag set, telling the
            // caller there is nothing more to play.
            if (Animations == null || Animations.Count == 0 || AreObjectEffectsDone)
            {
                AreObjectEffectsDone = true;
                return false;
            }
            var currentAnimation = Animations.GetCurrent();
            currentAnimation.TriggerAnimation();

            // On the last animation the timeline is marked done at once, but
            // OnAllAnimationsCompleted is raised only when that animation reports its own
            // completion.
            if (!Animations.HasNext())
            {
                AreObjectEffectsDone = true;
                currentAnimation.OnEffectCompleted += RiseAnimationsCompletedOnEffectCompleted;
                return true;
            }

            Animations.SetNext();

            // The with-previous branch recurses through the whole run of with-previous animations,
            // so they all start within this one call.
            switch (Animations.GetCurrent().Timing.TriggerType)
            {
                case PTiming.PAnimTriggerType.msoAnimTriggerWithPrevious:
                    {
                        DoObjectAnimation();
                        break;
                    }
                case PTiming.PAnimTriggerType.msoAnimTriggerAfterPrevious:
                    {
                        // Chains the next call to whichever earlier animation in the with-previous
                        // group finishes last. Its handler removes itself and then calls
                        // DoObjectAnimation.
                        var longestAnimationWithPrevious = ChooseLongestWithPreviousWithinTheSequence(Animations);
                        longestAnimationWithPrevious.OnEffectCompleted += new EventHandler<EventArgs>(currentAnimation_OnEffectCompleted);
                        break;
                    }
            }

            return true;
        }

        /// <summary>
        /// Completes a next animation
        /// </summary>
        public bool CompleteNextAnimation()
        {
            if (Animations == null || Animations.Count == 0 || AreObjectEffectsDone)
            {
                AreObjectEffectsDone = true;
                return false;
            }

            Animations.GetCurrent().Complete();

            if (!Animations.HasNext())
            {
                AreObjectEffectsDone = true;
                RiseAnimationsCompletedOnEffectCompleted(null, null);
                return true;
            }

            Animations.SetNext();

            // Both with-previous and after-previous successors are completed in the same call. One
            // call therefore finishes everything up to the next animation that has another trigger
            // type.
            switch (Animations.GetCurrent().Timing.TriggerType)
            {
                case PTiming.PAnimTriggerType.msoAnimTriggerWithPrevious:
                    {
                        return CompleteNextAnimation();
                    }
                case PTiming.PAnimTriggerType.msoAnimTriggerAfterPrevious:
                    {
                        return CompleteNextAnimation();
                    }
            }

            return true;
        }

        /// <summary>
        /// Complete first animation
        /// </summary>
        public bool CompleteFirstAnimation()
        {
            // Completes every animation whose RepeatCount is 0 or below, wherever it sits. It does
            // not move the position and always returns true.
            foreach (var animation in Animations.Values.Where(x => x.RepeatCount <= 0))
            {
                animation.Complete();
            }

            return true;
        }

        /// <summary>
        /// Scores each candidate as Duration * RepeatCount + TriggerDelayTime. It starts from the
        /// previous animation and walks back until it has checked the first one that is not
        /// with-previous. Example: A is on click (2 s, once, no delay) and scores 2; B is with
        /// previous (1 s, 3 times, 0.5 s delay) and scores 3.5. For C after previous, B is picked
        /// first, A's 2 does not beat 3.5, and A ends the walk, so B is returned. With no previous
        /// animation, the current one is returned.
        /// </summary>
        private AnimationAbstract ChooseLongestWithPreviousWithinTheSequence(SortedStateList<int, AnimationAbstract> animations)
        {
            if (animations.HasPrevious() == false)
                return animations.GetCurrent();

            var pickedAnimation = animations.GetPrevious();

            // Go backwards
            for (int i = animations.Index - 1; i >= 0; --i)
            {
                var animation = animations.Values[i];

                if ((animation.Duration * animation.RepeatCount + animation.Timing.TriggerDelayTime) > pickedAnimation.Duration * pickedAnimation.RepeatCount + pickedAnimation.Timing.TriggerDelayTime)
                    pickedAnimation = animation;

                if (animation.Timing.TriggerType != PTiming.PAnimTriggerType.msoAnimTriggerWithPrevious)
                    return pickedAnimation;
            }

            return pickedAnimation;
        }

        private void RiseAnimationsCompletedOnEffectCompleted(object sender, EventArgs e)
        {
            if (OnAllAnimationsCompleted != null)
                OnAllAnimationsCompleted(this, new EventArgs());
        }

        /// <summary>
        /// Removes itself from the sender before continuing, so a repeated completion event cannot
        /// advance the timeline twice.
        /// </summary>
        private void currentAnimation_OnEffectCompleted(object sender, EventArgs e)
        {
            var animAbstract = sender as AnimationAbstract;
            if (animAbstract != null)
                animAbstract.OnEffectCompleted -= currentAnimation_OnEffectCompleted;

            DoObjectAnimation();
        }

        private void currentAnimation_OnEffectAutoCompleted(object sender, EventArgs e)
        {
            var animAbstract = sender as AnimationAbstract;
            if (animAbstract != null)
                animAbstract.OnEffectCompleted -= currentAnimation_OnEffectCompleted;

            CompleteNextAnimation();
        }

        /// <summary>
        /// force clears the done flag, so an already finished timeline still runs
        /// CompleteNextAnimation. Looping animations anywhere in the list are completed first, then
        /// the chain from the current position.
        /// </summary>
        public void CompleteTimeline(bool force = false)
        {
            if (force)
            {
                AreObjectEffectsDone = false;
            }

            foreach (var animation in Animations.Values.Where(x => x.RepeatCount <= 0))
            {
                animation.Complete();
            }

            CompleteNextAnimation();
        }

        /// <summary>
        /// Detaches the after-previous continuation from default behaviour animations before
        /// stopping them, so a stopped effect cannot start the next one. Each Stop also cancels
        /// pending delayed triggers.
        /// </summary>
        public void StopAnimations()
        {
            var anims = Animations.Values;

            for (int i = 0; i < anims.Count; i++)
            {
                if (anims[i] is DefaultBehaviourAnimation)
                {
                    anims[i].OnEffectCompleted -= currentAnimation_OnEffectCompleted;
                }
                anims[i].Stop();
            }
        }
    }
}
