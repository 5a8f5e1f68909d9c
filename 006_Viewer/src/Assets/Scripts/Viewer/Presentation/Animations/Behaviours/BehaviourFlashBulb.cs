/*
 * Combines a fade and a scale into a pulse: by default the image scales by 1.07 on x and y and
 * fades to half alpha, and PingPong mode then plays it back. The reverse setup is the same as the
 * default, and Complete jumps both parts to their end.
 */
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{
    public class BehaviourFlashBulb : CombinedBehaviourAnimation, IDefaultBehaviour
    {
        private void Awake()
        {
            AddAnimationComponent<BehaviourFade>();
            AddAnimationComponent<BehaviourScale>();
        }

        public void SetDefault()
        {
            GetAnimationComponent<BehaviourScale>().ScaleByPercentage = new Vector3(1.07f, 1.07f, 0);
            GetAnimationComponent<BehaviourFade>().To = 0.5f;
            PlayMode = EnPlayMode.PingPong;
        }

        public void SetDefaultReverse()
        {
            SetDefault();
        }

        public override void Complete()
        {
            GetAnimationComponent<BehaviourFade>().Complete();
            GetAnimationComponent<BehaviourScale>().Complete();
        }
    }
}
