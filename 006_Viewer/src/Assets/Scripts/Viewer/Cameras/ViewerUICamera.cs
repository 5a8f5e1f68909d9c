using System.Collections.Generic;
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
                var results = new List<RaycastResult>();
                // With no current EventSystem the list stays empty, so null is returned.
                EventSystem.current?.RaycastAll(new PointerEventData(EventSystem.current) { position = Input.mousePosition }, results);
                if (results.Count == 0)
                {
                    return null;
                }

                // RaycastAll sorts its results, so the first one is the topmost element.
                return results[0];
            }
        }
    }
}
