/*
 * Measures time with Time.time: from Awake for the whole presentation, and from each
 * SlideManager.OnSlideShowed for the current slide. It also keeps the shown slide with the highest
 * ID.
 */
using CalraTo.Viewer.Managers;
using CalraTo.Viewer.Presentation.Slides;
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Behaviours
{
    /// <summary>
    /// Times the presentation and the slide shown, and keeps the furthest slide visited.
    /// </summary>
    public class PresentationStatisticsHandler : MonoBehaviour
    {
        private float m_PresentationStart;
        private float m_SlideStart;

        public Slide FurtherMostVisitedSlide { get; private set; }

        public float PresentationDuration => Time.time - m_PresentationStart;

        public float CurrentSlideDuration => Time.time - m_SlideStart;

        private void Awake()
        {
            m_PresentationStart = Time.time;
            m_SlideStart = Time.time;
            // The event is static, so the handler is removed in OnDestroy and a destroyed handler
            // is not called later.
            SlideManager.OnSlideShowed += HandleOnSlideShowed;
        }

        private void OnDestroy()
        {
            SlideManager.OnSlideShowed -= HandleOnSlideShowed;
        }

        private void HandleOnSlideShowed(object sender, int slideID)
        {
            m_SlideStart = Time.time;

            var slide = (sender as SlideManager)?.GetSlide(slideID);
            // Compares by ID, not by order of visits: going to slides 1 and 5 and back to 3 keeps
            // slide 5. An unknown slide, or a sender that is not a SlideManager, only resets the
            // slide timer.
            if (slide != null && (FurtherMostVisitedSlide == null || slide.ID > FurtherMostVisitedSlide.ID))
            {
                FurtherMostVisitedSlide = slide;
            }
        }
    }
}
