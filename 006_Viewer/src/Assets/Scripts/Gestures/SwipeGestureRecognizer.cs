/*
 * Detects horizontal swipes from the mouse or the first touch, raising a recognized event with the
 * signed X movement and a speed for qualifying frames, and a completed event on release.
 * RecognizeGesture routes to a desktop or handheld path by device type, and other device types
 * return false. Both paths keep per-gesture state in private fields between polls, so the method
 * has to be polled on each frame of a drag for deltas and the release to be seen.
 */
using UnityEngine;

namespace CalraTo.Gestures
{
    public class SwipeGestureRecognize : GestureRecognizer
    {
        /// <summary>
        /// The touch threshold is this value scaled by screen width via CalculateCorrenctDeadZone;
        /// the mouse path compares raw pixels against it unscaled.
        /// </summary>
        [SerializeField]
        private float m_DeadZone;

        private float m_LastMousePositionX { get; set; }
        private float m_LastTouchDelta { get; set; }
        private bool m_LastRecognized { get; set; }
        private float m_CorrectDeadZone
        {
            get
            {
                if (_CorrenctDeadZone == -1)
                {
                    _CorrenctDeadZone = CalculateCorrenctDeadZone(m_DeadZone);
                }
                return _CorrenctDeadZone;
            }
        }
        private float _CorrenctDeadZone = -1;
        private bool m_SwipeInProgress { get; set; }

        public override bool RecognizeGesture()
        {
            if (SystemInfo.deviceType == DeviceType.Desktop)
            {
                return RecognizeOnDesktopDevice();
            }
            else if (SystemInfo.deviceType == DeviceType.Handheld)
            {
                return RecognizeOnTouchDevice();
            }

            return false;
        }

        private bool RecognizeOnTouchDevice()
        {
            if (Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Moved)
                {
                    var delta = Input.GetTouch(0).deltaPosition;

                    m_LastTouchDelta = delta.x;

                    // Once a move exceeds the dead zone the swipe is latched, and later moves of
                    // any size are reported until the touch ends.
                    if (!m_SwipeInProgress && Mathf.Abs(m_LastTouchDelta) > CalculateCorrenctDeadZone(m_DeadZone))
                    {
                        m_SwipeInProgress = true;
                    }

                    if (m_SwipeInProgress)
                    {
                        // Speed is a fraction of screen width per second: 54 px on a 1080 px
                        // screen over 0.02 s gives 0.05 / 0.02 = 2.5.
                        ThrowEvent(EventType.GESTURE_RECOGNIZED, this,
                            new Gesture()
                            {
                                Type = GestureTypes.SWIPE,
                                GestureDelta = m_LastTouchDelta,
                                Speed = (m_LastTouchDelta / Screen.width) / Time.deltaTime
                            });
                        m_LastRecognized = true;
                        return true;
                    }
                }
            }

            if (Input.touchCount > 0)
            {
                // Completion is raised only for a touch that latched a swipe; a tap that never
                // passed the dead zone ends without an event.
                if (Input.GetTouch(0).phase == TouchPhase.Ended && m_SwipeInProgress)
                {
                    m_LastTouchDelta = 0;

                    ThrowEvent(EventType.GESTURE_COMPLETED, this, new Gesture() { Type = GestureTypes.SWIPE });
                    var result = m_LastRecognized;
                    m_LastRecognized = false;
                    m_SwipeInProgress = false;
                    return result;
                }
            }

            return false;
        }

        private float CalculateCorrenctDeadZone(float deadZone)
        {
            // Example: a dead zone of 0.2 on a 1440 px wide screen gives 0.2 × 1.333 × 100 ≈ 26.7
            // px.
            var scale = Screen.width / 1080.0f;
            deadZone = deadZone * scale * 100;
            return deadZone;
        }

        private bool RecognizeOnDesktopDevice()
        {
            if (Input.GetMouseButtonDown(0))
            {
                m_LastMousePositionX = Input.mousePosition.x;
            }

            if (Input.GetMouseButton(0))
            {
                // Previous minus current, so dragging left gives a positive delta; it is negated
                // below so rightward is positive, matching touch deltaPosition.x.
                var delta = m_LastMousePositionX - Input.mousePosition.x;

                m_LastMousePositionX = Input.mousePosition.x;

                // There is no latch here: each held frame must move more than the dead zone on its
                // own to be reported.
                if (Mathf.Abs(delta) > m_DeadZone)
                {

                    ThrowEvent(EventType.GESTURE_RECOGNIZED, this,
                        new Gesture()
                        {
                            Type = GestureTypes.SWIPE,
                            GestureDelta = -delta,
                            Speed = (-delta / Screen.width) / Time.deltaTime
                        });

                    m_LastRecognized = true;

                    return true;
                }
            }

            // Every mouse release raises completed, whether or not any frame was recognized; the
            // return value tells which.
            if (Input.GetMouseButtonUp(0))
            {
                ThrowEvent(EventType.GESTURE_COMPLETED, this, new Gesture() { Type = GestureTypes.SWIPE });

                m_LastMousePositionX = 0;

                var result = m_LastRecognized;
                m_LastRecognized = false;

                return result;
            }


            return false;
        }
    }
}
