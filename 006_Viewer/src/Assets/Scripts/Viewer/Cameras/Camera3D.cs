using UnityEngine;

namespace CalraTo.Viewer.Cameras
{
    /// <summary>
    /// The camera of the 3D content shown over the slides.
    /// </summary>
    public class Camera3D : MonoBehaviour
    {
        /// <summary>
        /// Adds a Camera component when the object has none, so this never returns null.
        /// </summary>
        public Camera Camera => GetComponent<Camera>() ? GetComponent<Camera>() : gameObject.AddComponent<Camera>();
    }
}
