using CalraTo.Viewer.Presentation.Behaviours;

namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{
    /// <summary>
    /// A shape linking to a slide of the presentation (a slide hyperlink): its trigger goes to the slide.
    /// </summary>
    public class BehaviourGoToSlide : BaseBehaviour
    {
        public int SlideIndex;

        public override void Action()
        {
            // The call is not awaited, and the index is passed on without checks.
            Singleton<PresentationControlsBehaviour>.Instance.GoToSlideAsync(SlideIndex);
        }
    }
}
