/*
 * PlayMaker action that, on entering its state, resolves SlideKey to a slide ID via the link
 * loader and the presentation controls' SlideManager, stores it in SlideID, and finishes at once.
 */
using HutongGames.PlayMaker;
using CalraTo.Viewer.Presentation.Behaviours;
using CalraTo.Viewer.PresentaionUtils._3D;

namespace CalraTo.PlayMaker.Actions {
    [ActionCategory("CalraTo")]
    public class GetSlideLink : FsmStateAction {
        public FsmString SlideKey;
        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmInt SlideID;

        public override void OnEnter() {
            SlideID.Value = SOLVIVIA_PresentationLinkLoader
                .GetSlideLink(SlideKey.ToString(), Singleton<PresentationControlsBehaviour>.Instance.SlideManager);
            Finish();
        }
    }
}
