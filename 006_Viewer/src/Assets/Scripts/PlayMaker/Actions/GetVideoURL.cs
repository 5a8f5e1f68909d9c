/*
 * PlayMaker action that looks up a video URL by name from the URL manager singleton and stores it
 * in UrlVideo on its first update.
 */
using HutongGames.PlayMaker;
using CalraTo.Viewer.Utils;

namespace CalraTo.PlayMaker.Actions {
    [ActionCategory("CalraTo")]
    public class GetVideoURL : FsmStateAction {
        public FsmString NameVideo;
        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmString UrlVideo;

        public override void OnEnter() {
            
        }

        /// <summary>
        /// Without a manager instance UrlVideo is left unchanged, yet the action still finishes.
        /// </summary>
        public override void OnUpdate() {
            if (Singleton<CalraToUrlManager>.Instance != null) {
                UrlVideo.Value = Singleton<CalraToUrlManager>.Instance.GetVideoURL(NameVideo.ToString());
            }
            Finish();
        }
    }
}
