namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{
    /// <summary>
    /// A shape linking to a web address (a web hyperlink): its trigger opens the address.
    /// </summary>
    public class BehaviourGoToURL : BaseBehaviour
    {
        public string URL;

        public override void Action()
        {
            // The address is passed as-is; this class does no validation.
            Singleton<WebBrowser>.Instance.OpenURL(URL);
        }
    }
}
