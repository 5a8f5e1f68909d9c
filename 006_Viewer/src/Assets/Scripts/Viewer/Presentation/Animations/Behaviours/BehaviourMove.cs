using UnityEngine;

namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{
    /**
     * Deals with the movement (position) of an image.
     */
    public class BehaviourMove : BaseBehaviourAnimation<Vector3>
    {
        protected override void Tween(Vector3 vec)
        {
            // Writes the value straight to the target's position each tick. It is absolute, not an
            // offset.
            TargetPosition = vec;
        }

        /**
         * Return the initial position of the animated object.
         */
        public override Vector3 GetInitial()
        {
            return TargetPosition;
        }
    }
}
