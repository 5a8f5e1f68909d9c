/*
 * Variant for shapes without an exit: it always applies the forward preset without attaching a
 * hide on completion, and InitShape leaves the object's active state and tag untouched.
 */
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{
    public class DefaultBehaviourAnimationNoExit : DefaultBehaviourAnimation
    {

        #region Constructors

        public DefaultBehaviourAnimationNoExit(GameObject gameObject) : base(gameObject)
        {
        }

        #endregion Constructors 
        public override void SetDefaultBehaviour(IDefaultBehaviour defaultBehaviour)
        {
            defaultBehaviour.SetDefault();
        }

        public override void InitShape()
        {
        }

     


    }



}
