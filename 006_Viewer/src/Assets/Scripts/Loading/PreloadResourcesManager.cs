/*
 * When the inspector flag is set, asks the presentation manager's 2D asset controller to load the
 * blending-mask atlas. Initialize must supply that manager before PreloadResources is called.
 */
using CalraTo.Viewer.Presentation;
using UnityEngine;

namespace CalraTo.Viewer.Managers
{
    public class PreloadResourcesManager : MonoBehaviour
    {
        private PresentationManager m_PresentationManager { get; set; }
        /// <summary>
        /// Set in the Unity inspector; when false, PreloadResources does nothing.
        /// </summary>
        [SerializeField] private bool m_PreloadBlendingMasks;
        public void Initialize(PresentationManager presentationManager)
        {
             m_PresentationManager = presentationManager;
        }

        public async void PreloadResources()
        {
            if (m_PreloadBlendingMasks)
            {
                PreloadBlendingMasks();
            }
        }

        private void PreloadBlendingMasks()
        {
            m_PresentationManager.AssetController2D.LoadAtlas("BlendingShader/BlendingMasks/BlendingMasks", true, false);
        }
    }
}
