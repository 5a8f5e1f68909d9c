/*
 * Drives a single behaviour animation component as a shape effect. Init<T> adds the component to
 * the wrapped GameObject and forwards its completion to EffectCompleted. DoEffect and DoComplete
 * show the object and its parent shape before starting or finishing it. InitShape hides entrance
 * targets once, using a GameObject tag as the marker, and SetDefaultBehaviour picks the reverse
 * preset for entrances and the forward preset with hiding for exits.
 */
using CalraTo.Viewer.Presentation.Behaviours;
using CalraTo.Viewer.Presentation.Slides;
using System;
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{
    public class DefaultBehaviourAnimation : AnimationAbstract
    {
		#region Constructors

		public DefaultBehaviourAnimation(GameObject gameObject)
			: base(gameObject)
		{
		}

		#endregion Constructors

		#region Methods

		BehaviourHide _hide;
        public BehaviourAnimation BehaviourAnimation;
        public string Name = "BehaviourAnimation";



        /// <summary>
        /// use it for setting the default behaviour animation where you also need to set IDefaultBehaviour interface functions
        /// </summary>
		public T Init<T>() where T : BehaviourAnimation
		{
			// Each call adds another component and subscription, and the fields then refer to the
			// latest one.
			T behaviourAnimation = m_GameObject.AddComponent<T>();
            BehaviourAnimation = behaviourAnimation;
            InitBehaviourAnimation(BehaviourAnimation);
            BehaviourAnimation.Trigger = Triggers.None;
            // Name becomes the full type name, including the namespace.
            Name = typeof(T).ToString();


            BehaviourAnimation.OnActionCompleted += BehaviourAnim_OnActionCompleted;
            return behaviourAnimation;
        }



		public override void DoEffect()
		{
			ParentShape?.gameObject.SetActive(true);
			m_GameObject.SetActive(true);
			BehaviourAnimation.Action();
		}

		public override void DoComplete()
		{
            if (ParentShape != null)
                ParentShape.AnimationDone = true;
			ParentShape?.gameObject.SetActive(true);
			m_GameObject.SetActive(true);
			BehaviourAnimation.Complete();
		}
        private void BehaviourAnim_OnActionCompleted(object sender, EventArgs e)
        {
            EffectCompleted();
        }

        public void ReInitShape()
        {
            m_GameObject.tag = "Untagged";
            InitShape();
        }

        public override void InitShape()
        {
			// The tag marks the object as prepared so repeated calls do not hide it again, and
			// ReInitShape clears it; Unity only accepts tags defined in the project's tag list.
			if (m_GameObject.tag == "AnimationInitialized")
			{
				return;
			}

            // Entrance targets start inactive until DoEffect activates them, except when the
            // parent shape has a video player, which stays active.
            if (!ShapeAnimation.Exit)
            {

                if (!ParentShape.HasVideoPlayer)
                {
                    m_GameObject.SetActive(false);
                }
                else
                {
                    m_GameObject.SetActive(true);
                }
            }
			m_GameObject.tag = "AnimationInitialized";
		}

		public virtual void SetDefaultBehaviour()
		{
			var defaultBehaviour = BehaviourAnimation as IDefaultBehaviour;

			if (defaultBehaviour != null)
			{
				SetDefaultBehaviour(defaultBehaviour);
			}
		}


        public virtual void SetDefaultBehaviour(IDefaultBehaviour defaultBehaviour)
		{
            // Entrances use SetDefaultReverse; exits use SetDefault and hide the parent shape when
            // the action completes.
            if (!ShapeAnimation.Exit)
            {

				defaultBehaviour.SetDefaultReverse();
                return;
            }
			BehaviourAnimation.DoActionOnComplete = ParentShape.Hide;
			defaultBehaviour.SetDefault();
        }



        public override void Stop()
        {
            base.Stop();
            BehaviourAnimation.Stop();
        }

        /// <summary>
        /// Applies a zero-length fade to 1 at once, with DestroyScript set on the helper component.
        /// </summary>
        public void SetAlphaToOne()
        {
            var fade = m_GameObject.AddComponent<BehaviourFade>();
            fade.To = 1;
            fade.EffectDuration = 0;
            fade.DestroyScript = true;
            fade.Action();
        }

		#endregion Methods
	}

}
