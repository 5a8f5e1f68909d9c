/*
 * Pairs a hide fade with a scale: by default it fades to 0 and shrinks to zero from the current
 * size, and the reverse setup makes it appear from zero scale up to the target's size.
 */
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{
    /// <summary>
    /// Scale an image 0-100 + hide
    /// </summary>
    public class BehaviourScaleAndFade : CombinedBehaviourAnimation, IDefaultBehaviour
    {
        protected virtual void Awake()
        {
            AddAnimationComponent<BehaviourHide>();
            AddAnimationComponent<BehaviourScale>();
            SetDefault();
        }

        public virtual void SetDefault()
        {
            GetAnimationComponent<BehaviourHide>().SetDefault();
            var scale = GetAnimationComponent<BehaviourScale>();
            scale.To = Vector3.zero;
            // Snaps back to the captured size so the shrink starts there.
            scale.SetToInitial();
        }

        public virtual void SetDefaultReverse()
        {
            GetAnimationComponent<BehaviourHide>().SetDefaultReverse();
            var scale = GetAnimationComponent<BehaviourScale>();
            // Reads the current scale as the end size before Initial is forced to zero.
            scale.To = Target.localScale;
            scale.Initial = Vector3.zero;
        }
    }
}
