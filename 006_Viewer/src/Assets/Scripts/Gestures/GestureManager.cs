/*
 * Singleton hub that subscribes to each recognizer's recognized and completed events and re-raises
 * them as its own, so listeners attach in one place. Awake registers the serialized recognizer
 * list. RecognizeGestures then polls every recognizer and reports whether any of them saw a
 * gesture.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CalraTo.Gestures
{
    public class GestureManager : Singleton<GestureManager>
    {
        public event OnGestureRecognizedDel OnGestureRecognized;
        public event OnGestureCompletedDel OnGestureCompleted;

        [SerializeField]
        private List<GestureRecognizer> m_GestureRecognizers;

        public List<GestureRecognizer> GestureRecognizers
        {
            get
            {
                return m_GestureRecognizers;
            }
        }

        public override void Awake()
        {
            base.Awake();

            RegisterGestureRecognizers();
        }

        /// <summary>
        /// Iterating the list that RegisterGestureRecoginzer also adds to works here because each
        /// item already passes its Contains check, so no Add happens during the loop.
        /// </summary>
        private void RegisterGestureRecognizers()
        {
            foreach (var recognizer in GestureRecognizers)
            {
                RegisterGestureRecoginzer(recognizer);
            }
        }

        public void RegisterGestureRecoginzer(GestureRecognizer recognizer)
        {
            if (!m_GestureRecognizers.Contains(recognizer))
            {
                m_GestureRecognizers.Add(recognizer);
            }

            // Handlers are attached on every call, even for a recognizer already in the list.
            recognizer.OnGestureRecognized += HandleOnGestureRecognized;
            recognizer.OnGestureCompleted += HandleOnGestureCompleted;
        }

        public bool RecognizeGestures()
        {
            bool result = false;

            foreach (var recognizer in m_GestureRecognizers)
            {
                // The call comes before || so every recognizer is still polled after one has
                // returned true.
                result = recognizer.RecognizeGesture() || result;
            }

            return result;
        }

        private void HandleOnGestureCompleted(GestureRecognizer sender, Gesture gesture)
        {
            OnGestureCompleted?.Invoke(sender, gesture);
        }

        private void HandleOnGestureRecognized(GestureRecognizer sender, Gesture gesture)
        {
            OnGestureRecognized?.Invoke(sender, gesture);
        }
    }
}
