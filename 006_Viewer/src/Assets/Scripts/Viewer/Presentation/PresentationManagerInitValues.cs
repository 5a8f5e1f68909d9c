/*
 * Holds the settings and scene objects that PresentationManager's constructor reads, including the
 * presentation folder, the asset bundle path, the slide and bundle parents, the prefabs, the
 * cameras, the canvas and the manager components. The caller fills these before constructing the
 * manager.
 */
using CalraTo.Viewer.Cameras;
using CalraTo.Viewer.KioskMode;
using CalraTo.Viewer.Managers;
using CalraTo.Viewer.Presentation.Behaviours;
using UnityEngine;

namespace CalraTo.Viewer.Presentation
{
    public class PresentationManagerInitValues
    {
        /// <summary>
        /// Folder that holds NewPresentation.json and the per-slide files. It also serves as the
        /// root folder for both asset controllers.
        /// </summary>
        public string Path { get; set; }
        public string AssetBundlesPath { get; set; }

        public Transform SlideParent { get; set; }
        public Transform AssetBundlesParent { get; set; }
        public GameObject SlidePrefab { get; set; }
        public Camera2D Camera2D { get; set; }
        public Camera3D Camera3D { get; set; }
        public Canvas SlideCanvas { get; set; }
        public LoadingManager LoadingManager { get; set; }
        public PresentationControlsBehaviour PresentationControlsBehaviour { get; set; }
        public PreloadResourcesManager PreloadResourcesManager { get; set; }
        public TransitionManager TransitionManager { get; set; }
        public UIManager UIManager { get; internal set; }
        public GameObject SlideAssetPrefab { get; internal set; }
        public KioskModeView KioskModeView { get; set; }
    }
}
