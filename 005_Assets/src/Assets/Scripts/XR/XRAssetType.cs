/*
 * XR asset kind, with NONE for assets that are neither AR nor VR.
 */
namespace CalraTo.XR
{
    public enum XRAssetType
    {
        AR, VR, NONE
    }
}
