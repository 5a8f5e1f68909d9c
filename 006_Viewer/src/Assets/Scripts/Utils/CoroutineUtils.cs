/*
 * Small coroutines to yield from other coroutines: wait until the end of the frame, for a number
 * of frames, or for a number of seconds.
 */
using System.Collections;
using UnityEngine;

namespace CalraTo.Utils
{
    /// <summary>
    /// Utilidad de Co-rutinas
    /// </summary>
    public static class CoroutineUtils
    {
        public static IEnumerator WaitForNextFrame()
        {
            yield return new WaitForEndOfFrame();
        }

        public static IEnumerator WaitForFrames(int framesCount = 1)
        {
            // A frame count of 0 or less yields nothing, so the wait ends at once.
            for (int i = 0; i < framesCount; i++)
            {
                yield return null;
            }
        }

        public static IEnumerator WaitForSeconds(float seconds)
        {
            yield return new WaitForSeconds(seconds);
        }
    }
}
