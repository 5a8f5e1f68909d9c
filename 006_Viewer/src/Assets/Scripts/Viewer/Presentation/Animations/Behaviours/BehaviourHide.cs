namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{
    public class BehaviourHide : BehaviourFade, IDefaultBehaviour
    {
        protected void Awake()
        {
            SetDefault();
        }

        public override void Action()
        {
            // Starts from the current alpha on each play and fades to the value set in To.
            SetInitial();
            base.Action();
        }

        /// <summary>
        /// Set the original behaviour setup
        /// </summary>
        public void SetDefault()
        {
            To = 0f;
        }

        /// <summary>
        /// Set the original reverse setup
        /// </summary>
        public void SetDefaultReverse()
        {
            // Reverse fades in, ending at full alpha.
            To = 1f;
            SetTo(0f);
        }
    }
}
