/*
 * Abstract base for gesture recognizers. Subclasses implement RecognizeGesture as a polling step
 * and report results through ThrowEvent, which raises one of two events that GestureManager
 * forwards.
 */
using UnityEngine;

namespace CalraTo.Gestures
{
    public abstract class GestureRecognizer : MonoBehaviour
    {
        public event OnGestureRecognizedDel OnGestureRecognized;
        public event OnGestureCompletedDel OnGestureCompleted;

        public enum EventType
        {
            GESTURE_RECOGNIZED,
            GESTURE_COMPLETED
        }

        protected virtual void Update()
        {
        }

        public abstract bool RecognizeGesture();

        /// <summary>
        /// Picks the event by eventType and passes sender through as given; nothing is raised when
        /// no handler is attached.
        /// </summary>
        protected virtual void ThrowEvent(EventType eventType, GestureRecognizer sender, Gesture gesture)
        {
            switch (eventType)
            {
                case EventType.GESTURE_RECOGNIZED:
                    OnGestureRecognized?.Invoke(sender, gesture);
                    break;

                case EventType.GESTURE_COMPLETED:
                    OnGestureCompleted?.Invoke(sender, gesture);
                    break;
            }
        }
    }
}
