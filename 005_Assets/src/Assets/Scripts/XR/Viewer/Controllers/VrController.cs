/*
 * Controls VR. PrepareExperience always throws ModuleNotImplementedException, so XrViewer's VR
 * branch fails before it reaches the empty StartExperience.
 */
using CalraTo.Exceptions;

namespace CalraTo.XR.Viewer.Controllers
{
    /// <summary>
    /// Controls VR experience.
    /// </summary>
    public class VrController : BaseXrController
    {
        public VrController()
        {
        }

        public override void PrepareExperience(XRViewerData data)
        {
            throw new ModuleNotImplementedException(this);
        }

        public override void StartExperience()
        {
        }
    }
}
