/*
 * Carries the data for one XR experience from the viewer through a controller into its connector.
 */
using CalraTo.MeetingsManagement.Models;

namespace CalraTo.XR.Viewer
{
    /// <summary>
    /// Provides data for XR experience.
    /// </summary>
    public class XRViewerData
    {
        public string URL { get; set; }

        public int AssetVersion { get; set; }

        public string AssetBundleName { get; set; }

        public string FilePath { get; set; }

        public XRAssetType AssetType { get; set; }

        /// <summary>
        /// Must be non-null, because the meeting record writes start, end, duration and location
        /// into this object.
        /// </summary>
        public PresentationMeeting PresentationMeetingData { get; set; }
    }
}
