/*
 * Shows m_UI while a presentation conversion runs, driven by static PresentationManager events. It
 * subscribes in OnEnable and unsubscribes in OnDisable, so a disabled view does not react.
 */
using CalraTo.Viewer.Presentation;
using System;
using UnityEngine;

namespace CalraTo.Viewer.Views
{
    public class PresentationConvertorView : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_UI;

        private void OnEnable()
        {
            PresentationManager.OnPresentationConvertBegan += HandleOnPresentationConvertBegan;
            PresentationManager.OnPresentationConvertCompleted += HandleOnPresentationConvertCompleted;
        }

        private void OnDisable()
        {
            // Unsubscribing stops the static events from still referencing this view after it is
            // disabled or destroyed.
            PresentationManager.OnPresentationConvertBegan -= HandleOnPresentationConvertBegan;
            PresentationManager.OnPresentationConvertCompleted -= HandleOnPresentationConvertCompleted;
        }

        private void HandleOnPresentationConvertCompleted(object sender, EventArgs e)
        {
            m_UI?.SetActive(false);
        }

        private void HandleOnPresentationConvertBegan(object sender, EventArgs e)
        {
            m_UI?.SetActive(true);
        }
    }
}
