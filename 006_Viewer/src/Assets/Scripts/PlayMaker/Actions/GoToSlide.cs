/*
 * PlayMaker action that asks the presentation controls to move to a slide on its first update,
 * then finishes whether or not the controls exist.
 */
using HutongGames.PlayMaker;
using CalraTo.Viewer.Presentation.Behaviours;

namespace CalraTo.PlayMaker.Actions {
    
    [ActionCategory("CalraTo")]
    public class GoToSlide : FsmStateAction {

        public FsmBool Absolute;
        public FsmInt SlideNumber;

        public override void OnEnter() {
            
        }

        public override void OnUpdate() {
            if (Singleton<PresentationControlsBehaviour>.IsCreated) {
                // When Absolute is false the number is incremented: SlideNumber 4 requests slide
                // 5.
                int slideNumberToGoNumeric  = Absolute.Value ? SlideNumber.Value : SlideNumber.Value + 1;
                Singleton<PresentationControlsBehaviour>.Instance.GoToSlideAsync(slideNumberToGoNumeric);
            }

            Finish();
        }
    }
}
