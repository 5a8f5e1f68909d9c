using System;
using UnityEngine;

namespace CalraTo.Viewer.Managers
{
    /// <summary>
    /// Transitions between slides: the slide size and the slide manager moving the slides; OnTransitionBegin tells the
    /// slides' media that the slide shown is about to change.
    /// </summary>
    public class TransitionManager : MonoBehaviour
    {
        public static event EventHandler OnTransitionBegin;

        public Vector2 SlideSize { get; private set; }

        public SlideManager SlideManager { get; private set; }

        public void Initialize(Vector2 slideSize, SlideManager slideManager)
        {
            SlideSize = slideSize;
            SlideManager = slideManager;
        }
    }
}
