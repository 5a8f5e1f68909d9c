/*
 * Carries a progress value and the loading stage it belongs to.
 */
using System;

namespace CalraTo.Viewer.Managers
{
    public class ProgressEventArgs : EventArgs
    {
        public float Progress { get; set; }
        public ProgressType Type { get; set; }
    }
}
