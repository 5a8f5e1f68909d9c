/*
 * Fades a target and its children by tweening one float alpha and passing each computed value
 * through SetAlpha to a lazily built list of components of type T. Subclasses supply the start
 * alpha and decide through HasProperty which child components take part.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{
    public abstract class BaseFade<T> : BaseBehaviourAnimation<float> where T : Component
    {
        private List<T> _components;

        protected List<T> Components
        {
            get
            {
                if (_components == null)
                {
                    // Inactive children are included; if none are found, the list stays null and
                    // the search repeats on the next read.
                    T[] childComponents = Target.GetComponentsInChildren<T>(true);
                    if (childComponents != null && childComponents.Length != 0)
                    {
                        _components = new List<T>();
                        // Components on Target itself are added without the HasProperty filter;
                        // only children are filtered.
                        _components.AddRange(Target.GetComponents<T>());

                        for (int i = 0; i < childComponents.Length; i++)
                        {
                            if (HasProperty(childComponents[i]))
                            {
                                _components.Add(childComponents[i]);
                            }
                        }
                    }
                }
                return _components;
            }
        }

        protected override void Tween(float a)
        {
            // With no matching components, the tween value is dropped silently.
            if (HasComponent())
            {
                for (int i = 0; i < Components.Count; i++)
                {
                    SetAlpha(a, Components[i]);
                }
            }
        }

        /// <summary>
        /// Return the alhpa value of the current color of the substitution component.
        /// </summary>
        public abstract override float GetInitial();

        protected abstract void SetAlpha(float alpha, T p);

        public virtual bool HasProperty(T component)
        {
            return true;
        }

        protected bool HasComponent()
        {
            if (Components != null && Components.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
