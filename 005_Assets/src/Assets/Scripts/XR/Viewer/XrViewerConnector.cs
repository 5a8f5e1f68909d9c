/*
 * Holds settings and data for a running XR experience and closes it through a static event that
 * BaseXrController subscribes to. The most recently constructed instance is exposed through
 * Instance.
 */
using System;
using UnityEngine;
using CalraTo.MeetingsManagement.Models;

namespace CalraTo.XR.Viewer
{
    /// <summary>
    /// Holds and connects data needed to control the XR experience.
    /// </summary>
    public class XrViewerConnector
    {
        private static XrViewerConnector m_Instance;

        public XRViewerData Data;
        public bool LightEstimation;
        /// <summary>
        /// When BaseXrController prepares an experience, it replaces this default of 60 with the
        /// automaticaly-close-meetings setting.
        /// </summary>
        public int AutoCloseMeetingMinutes = 60;

        public static event Action<string> OnCloseXrViewer;

        public XrViewerConnector()
        {
            m_Instance = this;
        }

        public static XrViewerConnector Instance => m_Instance;

        /// <summary>
        /// Triggers event to close viewer.
        /// </summary>
        public void CloseXrViewer(string forcedEndTime = null)
        {
            if (forcedEndTime != null)
            {
                // Given a forced end time, this creates a handler object that survives scene loads
                // and holds that time, before the close event fires.
                var autoCloseHandler = new GameObject("AutoCloseMeetingHandler");
                GameObject.DontDestroyOnLoad(autoCloseHandler);
                var component = autoCloseHandler.AddComponent<AutoCloseMeetingHandler>();
                component.ForcedEndTime = forcedEndTime;
            }

            OnCloseXrViewer?.Invoke(forcedEndTime);
        }
    }
}
