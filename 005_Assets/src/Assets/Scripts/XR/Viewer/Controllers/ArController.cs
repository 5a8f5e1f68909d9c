/*
 * Starts the AR experience by recording the start time for the meeting record, then loading the
 * ArViewer scene.
 */
using System;

namespace CalraTo.XR.Viewer.Controllers
{
    /// <summary>
    /// Controls AR experience.
    /// </summary>
    public class ArController : BaseXrController
    {
        public ArController()
        {
        }

        public override void StartExperience()
        {
            m_StartTime = DateTimeOffset.Now;
            SceneManager.LoadSceneAsync("ArViewer");
        }
    }
}
