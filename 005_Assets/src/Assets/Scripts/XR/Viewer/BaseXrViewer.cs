using CalraTo.XR.Viewer.Controllers;

namespace CalraTo.XR.Viewer
{
    /// <summary>
    /// Responsible for starting AR or VR experience.
    /// </summary>
    public abstract class BaseXrViewer
    {
        /// <summary>
        /// Starts corresponding XR experience.
        /// </summary>
        public abstract void OpenXrExperience();

        /// <summary>
        /// Provides controller for AR experience.
        /// </summary>
        protected BaseXrController m_ArController { get; set; }

        /// <summary>
        /// Provides controller for VR experience.
        /// </summary>
        protected BaseXrController m_VrController { get; set; }

        /// <summary>
        /// Asset to be open in viewer.
        /// </summary>
        public XRViewerData Data { get; set; }

        /// <summary>
        /// Experience type to be open.
        /// </summary>
        public XRAssetType ExperienceType { get; set; }

    }
}
