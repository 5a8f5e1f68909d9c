using UnityEngine;
using UnityEngine.EventSystems;

namespace CalraTo.Viewer.Cameras
{
    /// <summary>
    /// The camera of the viewer's UI; the element under the pointer, if any (its caller tells a UI element by its layer).
    /// </summary>
    public class ViewerUICamera : MonoBehaviour
    {
        public RaycastResult? LastMouseHit
        {
            get
            {
                var selected = EventSystem.current?.currentSelectedGameObject;
                if (selected == null)
                {
                    return null;
                }

                return new RaycastResult { gameObject = selected };
            }
        }
    }
}
