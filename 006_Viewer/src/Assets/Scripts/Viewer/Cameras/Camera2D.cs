using UnityEngine;

namespace CalraTo.Viewer.Cameras
{
    /// <summary>
    /// The camera of the slides: fitted to the slide's aspect ratio; it finds the slide object under the pointer.
    /// </summary>
    public class Camera2D : Singleton<Camera2D>, ICameraRaycaster
    {
        private RaycastHit m_LastHit;

        /// <summary>
        /// Adds a Camera component when the object has none, so this never returns null.
        /// </summary>
        public Camera Camera => GetComponent<Camera>() ? GetComponent<Camera>() : gameObject.AddComponent<Camera>();

        /// <summary>
        /// Stays 16:9 until SetCameraAspectRation is called.
        /// </summary>
        public Vector2 AspectRatio { get; private set; } = new Vector2(16, 9);

        /// <summary>
        /// The last object hit under the pointer.
        /// </summary>
        public RaycastHit LastHit => m_LastHit;

        /// <summary>
        /// What is under the pointer now.
        /// </summary>
        public RaycastHit LastMouseHit
        {
            get
            {
                // The raycast result is ignored. On a miss, the default hit with a null collider
                // is returned, while LastHit keeps the last real hit.
                Physics.Raycast(Camera.ScreenPointToRay(Input.mousePosition), out var hit);
                if (hit.collider != null)
                {
                    m_LastHit = hit;
                }

                return hit;
            }
        }

        public void SetCameraAspectRation(Vector2 slideSize)
        {
            AspectRatio = slideSize;
        }
    }
}
