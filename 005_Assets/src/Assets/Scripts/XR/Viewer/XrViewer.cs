/*
 * Opens an AR or VR experience through one of two controllers built in the constructor, first
 * preparing it with Data and then starting it. Data and ExperienceType must be set before
 * OpenXrExperience is called. ExperienceType picks the branch, not Data.AssetType.
 */
using System;
using CalraTo.XR.Viewer.Controllers;

namespace CalraTo.XR.Viewer
{
    /// <summary>
    /// Responsible for starting AR or VR experience.
    /// </summary>
    public class XrViewer : BaseXrViewer
    {
        public XrViewer()
        {
            m_ArController = new ArController();
            m_VrController = new VrController();
        }

        public override void OpenXrExperience()
        {
            switch (ExperienceType)
            {
                case XRAssetType.AR:
                {
                    try
                    {
                        m_ArController.PrepareExperience(Data);
                        m_ArController.StartExperience();
                    }
                    catch (Exception e)
                    {
                        // Any failure while preparing or starting is rethrown, with the original
                        // exception kept as the inner exception.
                        throw new Exception($"[Xr Viewer]: Cannot start XR experience.", e);
                    }

                    break;
                }
                case XRAssetType.VR:
                {
                    try
                    {
                        m_VrController.PrepareExperience(Data);
                        m_VrController.StartExperience();
                    }
                    catch (Exception e)
                    {
                        throw new Exception($"[Xr Viewer]: Cannot start XR experience.", e);
                    }

                    break;
                }
                default:
                {
                    // Any enum value other than AR or VR is rejected here.
                    throw new Exception($"Unknown experience type ({ExperienceType}).");
                }
            }
        }
    }
}
