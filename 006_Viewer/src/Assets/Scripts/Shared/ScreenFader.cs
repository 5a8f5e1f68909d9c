/*
 * Runs a full-screen colour overlay through static calls on the last instance that ran Awake.
 * FadeIn raises the image's alpha from 0 to 255 over m_FadingTime and leaves the canvas on;
 * FadeOut lowers it from 255 to 0 and then hides the canvas. The static m_IsFaded flag means a
 * fade in the same direction is skipped unless force is set. m_IsFading makes a later fade wait
 * for the running one to finish. Each callback runs only after the final alpha is set.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.Shared
{
    public class ScreenFader : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so if several faders exist, the last one to wake handles every call.
        /// </summary>
        static ScreenFader m_Instance { get; set; }

        [SerializeField]
        Canvas m_FadeCanvas;
        [SerializeField]
        Image m_FadeImage;
        [SerializeField]
        float m_FadingTime;

        static bool m_IsFaded { get; set; }
        bool m_IsFading { get; set; }


        void Awake()
        {
            m_Instance = this;            
        }

        public static void FadeIn(Action callback = null, Color? color = null, bool force = false)
        {
            // A FadeIn while the screen is already faded is ignored unless force is true; black is
            // used when no colour is given.
            if (!m_IsFaded || force)
            {
                m_Instance.StartCoroutine(m_Instance.FadeInCor((color != null) ? (Color)color : new Color(0f, 0f, 0f), callback));
            }
        }

        public static void FadeOut(Action callback = null, Color? color = null, bool force = false)
        {
            if (m_IsFaded || force)
            {
                m_Instance?.StartCoroutine(m_Instance?.FadeOutCor((color != null) ? (Color)color : new Color(0f, 0f, 0f), callback));
            }
        }

        IEnumerator FadeInCor(Color color, Action callback = null)
        {
            while (m_IsFading == true)
            {
                yield return null;
            }
            m_IsFading = true;
            m_FadeCanvas.enabled = true;
            // Colour channels from 0 to 1 are scaled to bytes; for example, 0.5 becomes 127. The
            // fade starts fully transparent.
            m_FadeImage.color = new Color32((byte)(color.r * 255), (byte)(color.g * 255), (byte)(color.b * 255), 0);

            float timeElapsed = 0;
            while (timeElapsed < m_FadingTime)
            {
                // Alpha follows elapsed time; for example, with 1 s of fading time and 0.25 s
                // elapsed, alpha is 63.
                int alpha = (int)(Mathf.Lerp(0, 255, timeElapsed / m_FadingTime));
                m_FadeImage.color = new Color32((byte)(color.r * 255), (byte)(color.g * 255), (byte)(color.b * 255), (byte)alpha);
                timeElapsed += Time.deltaTime;
                yield return null;
            }
            // The loop can end below full alpha, so the final value is set exactly. A fading time
            // of 0 skips straight here.
            m_FadeImage.color = new Color32((byte)(color.r * 255), (byte)(color.g * 255), (byte)(color.b * 255), 255);
            m_IsFading = false;
            m_IsFaded = true;

            if (callback != null)
            {
                callback();
            }
        }

        IEnumerator FadeOutCor(Color color, Action callback = null)
        {
            while (m_IsFading == true)
            {
                yield return null;
            }
            m_IsFading = true;
            m_FadeCanvas.enabled = true;

            // The fade out starts fully opaque, whatever the overlay showed before.
            m_FadeImage.color = new Color32((byte)(color.r * 255), (byte)(color.g * 255), (byte)(color.b * 255), 255);

            float timeElapsed = 0;
            while (timeElapsed < m_FadingTime)
            {
                int alpha = (int)(Mathf.Lerp(255, 0, timeElapsed / m_FadingTime));
                m_FadeImage.color = new Color32((byte)(color.r * 255), (byte)(color.g * 255), (byte)(color.b * 255), (byte)alpha);
                timeElapsed += Time.deltaTime;
                yield return null;
            }
            m_FadeImage.color = new Color32((byte)(color.r * 255), (byte)(color.g * 255), (byte)(color.b * 255), 0);
            m_IsFading = false;
            m_IsFaded = false;
            // The canvas is turned off only after alpha reaches 0.
            m_FadeCanvas.enabled = false;

            if (callback != null)
            {
                callback();
            }
        }
    }
}
