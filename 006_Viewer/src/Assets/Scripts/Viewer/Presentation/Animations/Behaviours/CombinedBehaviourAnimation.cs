/*
 * Groups several behaviour animations under one controller and keeps them in step. Children are
 * stored by their concrete type, one per type, and each is added as a component on the target's
 * GameObject. On adding, UnifyProperties copies duration, easing, trigger, destroy, disable and
 * reverse settings, but not repetitions, play mode or loop. Every overridden setter forwards its
 * value to all current children, so later changes reach them too. Action starts each child and,
 * when none loops, schedules ActionCompleted after EffectDuration.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{

    public abstract class CombinedBehaviourAnimation : BehaviourAnimation
    {
        private float _effectDuration = 1f;

        /// <summary>
        /// Keyed by the child's type, so two children of the same class cannot coexist.
        /// </summary>
        protected Dictionary<Type, BehaviourAnimation> _usedBehaviours;

        private bool _reverse = false;

        protected CombinedBehaviourAnimation()
        {
        }

        /// <summary>
        /// A looping child makes the group open-ended, so Action skips the completion timer when
        /// this is true.
        /// </summary>
        public bool AnyAnimationIsLooped
        {
            get
            {
                foreach (BehaviourAnimation item in UsedAnimations.Values)
                {
                    if (item.Loop)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public override int Repetitions
        {
            get { return _repetitions; }
            set
            {
                _repetitions = value;
                foreach(var item in UsedAnimations.Values)
                {
                    item.Repetitions = _repetitions;
                }
            }
        }

        public override BehaviourAnimation.EnPlayMode PlayMode
        {
            get { return _playMode; }
            set
            {
                _playMode = value;
                foreach (var item in UsedAnimations.Values)
                {
                    item.PlayMode = _playMode;
                }
            }
        }

        public override bool Loop
        {
            get { return _loop; }
            set
            {
                _loop = value;
                foreach (var item in UsedAnimations.Values)
                {
                    item.Loop = _loop;
                }
            }
        }

        public override EasingModeEnum EasingMode
        {
            get { return _easingMode; }
            set
            {
                foreach (var item in UsedAnimations.Values)
                {
                    item.EasingMode = value;
                }
                _easingMode = value;
            }
        }

        public override EasingTypeEnum EasingType
        {
            get { return _easingType; }
            set
            {
                _easingType = value;
                // The group's own easing function is rebuilt from EasingType and the current
                // EasingMode, so set EasingMode first; the EasingMode setter does not rebuild it.
                _easingFunction = EasingFunctionFactory.GetEasingFunction(EasingType, EasingMode);
                foreach (var item in UsedAnimations.Values)
                {
                    item.EasingType = value;
                }
            }
        }

        public override float EffectDuration
        {
            // With children, the value is recomputed on each read and cached. A child replaces the
            // running value when its plain duration exceeds it, and the stored value is that
            // duration times its Repetitions; children of 0.5 s and 1 s with one repetition each
            // give 1 s. With no children the cached value, initially 1, is returned.
            get{
                if (UsedAnimations.Values.Count > 0)
                {
                    float effectDuration = 0;
                    foreach(var item in UsedAnimations.Values)
                    {
                        if(item.EffectDuration > effectDuration)
                        {
                            effectDuration = item.EffectDuration * item.Repetitions;
                        }
                    }
                    _effectDuration = effectDuration;
                }

                return _effectDuration; 
            }
            set
            {

                // Zero or negative values reach the children as given; only the group's cached
                // copy is raised to EPSILON, and the getter returns that copy only while there are
                // no children.
                foreach (var item in UsedAnimations.Values)
                {
                    item.EffectDuration = value;
                }
                _effectDuration = value;
                if (_effectDuration <= 0f)
                {
                    _effectDuration = EPSILON;
                }
            }
        }

        /// <summary>
        /// Created lazily, so members can iterate it without a null check.
        /// </summary>
        protected Dictionary<Type, BehaviourAnimation> UsedAnimations
        {
            get
            {
                if (_usedBehaviours == null)
                {
                    _usedBehaviours = new Dictionary<Type, BehaviourAnimation>();
                }
                return _usedBehaviours;
            }
        }

        public override bool Reverse
        {
            get{return _reverse;}
            set{
                // Children are updated before the group's own flag, and targets computed by
                // subclasses are not recomputed here.
                foreach (var item in UsedAnimations.Values)
                {
                    item.Reverse = value;
                }
                _reverse = value;
            }
        }


        public override void Action()
        {

            foreach (BehaviourAnimation item in UsedAnimations.Values)
            {
                item.Action();
            }
            if (!AnyAnimationIsLooped)
            {
                // Invoke calls the method by name after EffectDuration seconds; when a child loops
                // no completion is scheduled.
                Invoke("ActionCompleted", EffectDuration);
            }
        }

        public override void Complete()
        {
            foreach (BehaviourAnimation item in UsedAnimations.Values)
            {
                item.Complete();
            }
        }

        /// <summary>
        /// Registers existing animations without copying settings; Dictionary.Add throws if a type
        /// is already present.
        /// </summary>
        public void InitCombinedBehaviours(params BehaviourAnimation[] behaviourAnimations)
        {
            foreach (var item in behaviourAnimations)
            {
                UsedAnimations.Add(item.GetType(), item);
            }
        }

        public T AddAnimationComponent<T>() where T : BehaviourAnimation
        {
            // A duplicate logs a warning and returns null instead of the existing child;
            // GetAnimationComponent returns the existing one.
            if (UsedAnimations.ContainsKey(typeof(T)))
            {
                Debug.LogWarning("You have already added " + typeof(T).ToString() +" component. " + this.name);
                return default(T);
            }
            
            T behaviourAnimation = AddBehaviour<T>();
			UsedAnimations.Add(typeof(T), behaviourAnimation);
			return behaviourAnimation;
        }
        
        protected T AddBehaviour<T>() where T : BehaviourAnimation
        {
            // The child lives on the target's GameObject, which may differ from this component's
            // own object.
            T behaviourAnimation = Target.gameObject.AddComponent<T>();
            UnifyProperties(behaviourAnimation);
            return behaviourAnimation;
        }

        public void UnifyProperties(BehaviourAnimation behaviourAnimation)
        {
            // Reading EffectDuration here may recompute it from the children already added.
            behaviourAnimation.EffectDuration = EffectDuration;
            behaviourAnimation.EasingMode = EasingMode; 
            // Trigger is forced to None on every child; only the group keeps its own trigger.
            behaviourAnimation.Trigger = Triggers.None;
            behaviourAnimation.DestroyScript = DestroyScript;
            behaviourAnimation.EasingType = EasingType;
            behaviourAnimation.Disable = Disable;
			behaviourAnimation.Reverse = Reverse;
		}

        public bool HasAnimationComponent<T>() where T : BehaviourAnimation
        {
            if (UsedAnimations.ContainsKey(typeof(T)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A missing child is created on demand with a warning and copied settings; null comes back
        /// only if the add did not register it.
        /// </summary>
        public T GetAnimationComponent<T>() where T : BehaviourAnimation
        {
            if (HasAnimationComponent<T>())
            {
                return UsedAnimations[typeof(T)] as T;
            }
            else
            {
                Debug.LogWarning("This animation: " + Target.gameObject.name + " does not have " + typeof(T)?.ToString() + " component. \n Adding component");
                AddAnimationComponent<T>();
                if (HasAnimationComponent<T>())
                {
                    return UsedAnimations[typeof(T)] as T;
                }
            }
            return default(T);
        }

        public void RemoveAnimationComponent<T>() where T : BehaviourAnimation
        {
            if (HasAnimationComponent<T>())
            {
                // The child runs its OnDestroyScript cleanup before it is dropped from the map.
                GetAnimationComponent<T>().OnDestroyScript();
                UsedAnimations.Remove(typeof(T));
            }
        }

        public override void Stop()
        {
            if (UsedAnimations == null)
            {
                return;
            }

            foreach(var item in UsedAnimations.Values)
            {
                item.Stop();
            }
        }

        public override void Pause()
        {
            if (UsedAnimations == null)
            {
                return;
            }

            foreach (var item in UsedAnimations.Values)
            {
                item.Pause();
            }
        }

        /// <summary>
        /// Play and Action behave the same here.
        /// </summary>
        public override void Play()
        {
            Action();
        }

        /// <summary>
        /// Flattens every child's easing functions; the group's own function is not included.
        /// </summary>
        public override List<IEasingFunction> GetEasingFunctions()
        {
            List<IEasingFunction> easingFunctions = new List<IEasingFunction>();
            foreach (var item in UsedAnimations.Values)
            {
                easingFunctions.AddRange(item.GetEasingFunctions());
            }
            return easingFunctions;
        }
    }
}
