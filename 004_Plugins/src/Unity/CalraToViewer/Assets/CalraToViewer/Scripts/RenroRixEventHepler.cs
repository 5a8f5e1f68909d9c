/*
 * Static event hub that ExitViewer fires so subscribers can release memory after a presentation
 * closes.
 */
using System;

namespace CalraTo.RenroRixNS
{
    public static class RenroRixEventHepler
    {
        public static event Action OnClearMemory;

        public static void FireOnClearMemory()
        {
            OnClearMemory?.Invoke();
        }
    }
}
