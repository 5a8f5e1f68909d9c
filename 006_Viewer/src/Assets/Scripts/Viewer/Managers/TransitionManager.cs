using System;
using CalraTo.Gestures;
using CalraTo.Viewer.Presentation.Behaviours;
using UnityEngine;

namespace CalraTo.Viewer.Managers
{
    /// <summary>
    /// Transitions between slides: the slide size and the slide manager moving the slides; OnTransitionBegin tells the
    /// slides' media that the slide shown is about to change. A swipe of the gesture manager moves to the next or the previous
    /// slide where the slide shown can be swiped.
    /// </summary>
    public class TransitionManager : MonoBehaviour
    {
        public static event EventHandler OnTransitionBegin;

        public Vector2 SlideSize { get; private set; }

        public SlideManager SlideManager { get; private set; }

        private float m_SwipeDelta;

        public void Initialize(Vector2 slideSize, SlideManager slideManager)
        {
            SlideSize = slideSize;
            SlideManager = slideManager;

            if (Singleton<GestureManager>.IsCreated)
            {
                Singleton<GestureManager>.Instance.OnGestureRecognized += HandleOnGestureRecognized;
                Singleton<GestureManager>.Instance.OnGestureCompleted += HandleOnGestureCompleted;
            }
        }

        /// <summary>
        /// The slide shown is about to change.
        /// </summary>
        public void BeginTransition()
        {
            OnTransitionBegin?.Invoke(this, EventArgs.Empty);
        }

        private void OnDestroy()
        {
            // Unsubscribing keeps the gesture manager from calling handlers on a destroyed
            // manager.
            if (Singleton<GestureManager>.IsCreated)
            {
                Singleton<GestureManager>.Instance.OnGestureRecognized -= HandleOnGestureRecognized;
                Singleton<GestureManager>.Instance.OnGestureCompleted -= HandleOnGestureCompleted;
            }
        }

        private void HandleOnGestureRecognized(GestureRecognizer sender, Gesture gesture)
        {
            if (gesture.Type == GestureTypes.SWIPE)
            {
                // Deltas add up over every recognized swipe event until the gesture completes.
                m_SwipeDelta += gesture.GestureDelta;
            }
        }

        private void HandleOnGestureCompleted(GestureRecognizer sender, Gesture gesture)
        {
            var delta = m_SwipeDelta;
            // The sum is reset before any check, so a swipe that is ignored below never carries
            // over into the next gesture.
            m_SwipeDelta = 0;
            if (gesture.Type != GestureTypes.SWIPE || delta == 0 || SlideManager == null || !SlideManager.GetActualSlide().CanSwipe)
            {
                return;
            }

            // A negative total (for example, events of -30 and +10 giving -20) goes to the next
            // slide; any positive total goes to the previous one.
            if (delta < 0)
            {
                Singleton<PresentationControlsBehaviour>.Instance.GoToNextSlideAsync();
            }
            else
            {
                Singleton<PresentationControlsBehaviour>.Instance.GoToPreviousSlideAsync();
            }
        }
    }
}
