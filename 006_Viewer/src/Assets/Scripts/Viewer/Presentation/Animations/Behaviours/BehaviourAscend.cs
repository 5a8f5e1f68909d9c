/*
 * Pairs a hide step with a half-unit vertical move: the default preset moves the target down 0.5,
 * while the reverse preset first shifts the target down 0.5 and then moves it back up as the hide
 * value runs from 0 to 1.
 */
using CalraTo.Viewer.Presentation.Behaviours;
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{
    public class BehaviourAscend : CombinedBehaviourAnimation, IDefaultBehaviour
    {

		protected void Awake()
		{
			this.AddAnimationComponent<BehaviourHide>();
			this.AddAnimationComponent<BehaviourMove>();
			SetDefault();
		}

		public void SetDefault()
		{
			this.GetAnimationComponent<BehaviourHide>().SetDefault();
			this.GetAnimationComponent<BehaviourMove>().By = new Vector3(0, -0.5f, 0);
		}

        public void SetDefaultReverse()
        {
			this.GetAnimationComponent<BehaviourHide>().SetTo(0);
			TargetPosition += new Vector3(0, -0.5f, 0);
			this.GetAnimationComponent<BehaviourHide>().To = 1;
            this.GetAnimationComponent<BehaviourMove>().By = new Vector3(0, 0.5f, 0);
        }
		
	}

}
