/*
 * Exposes two stored RaycastHit results: the last hit and the last mouse hit.
 */
using UnityEngine;

namespace CalraTo.Viewer.Cameras
{
    public interface ICameraRaycaster
    {
        RaycastHit LastHit { get; }
        RaycastHit LastMouseHit { get; }
    }
}
