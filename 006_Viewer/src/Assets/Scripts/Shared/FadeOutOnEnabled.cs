/*
 * Each time this component is enabled, it asks ScreenFader to fade the overlay out.
 */
using UnityEngine;

namespace CalraTo.Shared
{
    public class FadeOutOnEnabled : MonoBehaviour
    {
        void OnEnable()
        {
            ScreenFader.FadeOut();
        }
    }
}
