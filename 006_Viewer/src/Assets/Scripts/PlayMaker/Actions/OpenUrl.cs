using HutongGames.PlayMaker;

namespace CalraTo.PlayMaker.Actions {
    /**
    * @brief This action opens URL in the browser.
    */
    [ActionCategory("CalraTo")]
    public class OpenUrl : FsmStateAction {

        [RequiredField]
        public FsmString Url;

        /// <summary>
        /// Opens the URL on entering the state and finishes in the same step.
        /// </summary>
        public override void OnEnter() {
            Singleton<WebBrowser>.Instance.OpenURL(Url.Value);
            Finish();
        }
    }
}
