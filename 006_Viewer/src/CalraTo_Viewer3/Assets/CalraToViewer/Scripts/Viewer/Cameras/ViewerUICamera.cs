using UnityEngine;
using UnityEngine.EventSystems;

namespace CalraTo.Viewer.Cameras
{
    /// <summary>
    /// The camera of the viewer's UI; the UI element under the pointer, if any.
    /// </summary>
    public class ViewerUICamera : MonoBehaviour
    {
        public RaycastResult? LastMouseHit
        {
            get
            {
                var selected = EventSystem.current?.currentSelectedGameObject;
                if (selected == null || selected.layer != LayerMask.NameToLayer("UI"))
                {
                    return null;
                }

                return new RaycastResult { gameObject = selected };
            }
        }
    }
}
