/*
 * Drives the AR Foundation side of the viewer each frame, following ArViewerManager's state. While
 * searching, it raises SurfaceFound as soon as any plane is tracked. While placing, it raycasts
 * the first touch against detected planes, asks AssetBundleHandler to instantiate the loaded
 * bundle at the hit pose, and then raises AssetBundlePlaced. It also shows or hides plane and
 * point-cloud visuals, hides newly detected planes while visuals are off, and offers a session
 * reset and a light-estimation toggle. References are taken in Awake, which runs before OnEnable
 * subscribes to plane changes.
 */
using System;
using System.Collections.Generic;
using CalraTo.AR.AssetBundles;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.ARFoundation;
using UnityEngine.XR.ARSubsystems;

namespace CalraTo.AR.Tracker
{
    /// <summary>
    /// Handles all the AR content.
    /// </summary>
    public class ArFoundationController : MonoBehaviour
    {
        #region Inspector

        [SerializeField]
        private LightEstimation m_LightEstimation;

        #endregion Inspector

        ARRaycastManager m_RaycastManager;

        ARPlaneManager m_PlaneManager;

        ARPointCloudManager m_PointCloudManager;

        ARSession m_ArSession;

        //State Handling
        private ArViewerManager m_ArViewerManager;

        private CalraToArState m_CurrentAppState;

        AssetBundleHandler m_AssetBundleHandler;

        /// <summary>
        /// Shared across calls and refilled by each Raycast, so no new list is allocated per frame.
        /// </summary>
        static List<ARRaycastHit> s_Hits = new List<ARRaycastHit>();

        /// <summary>
        /// Is the AR session rendering the point clouds and planes?
        /// </summary>
        bool m_VisualsEnabled;

        public static event Action SurfaceFound;
        public static event Action AssetBundlePlaced;

        private void Awake()
        {
            m_ArViewerManager = ArViewerManager.Instance;
            m_RaycastManager = GetComponent<ARRaycastManager>();
            m_PlaneManager = GetComponent<ARPlaneManager>();
            m_PointCloudManager = GetComponent<ARPointCloudManager>();
            m_ArSession = FindObjectOfType<ARSession>();
            m_AssetBundleHandler = AssetBundleHandler.Instance;
        }

        void Update()
        {
            // The state is polled every frame rather than received as an event, so a state change
            // takes effect on the next Update.
            m_CurrentAppState = m_ArViewerManager.State;

            if (m_CurrentAppState == CalraToArState.SurfaceSearching)
                SurfaceSearchingCycle();
            else if (m_CurrentAppState == CalraToArState.ObjectPlacing)
                ObjectPlacingCycle();
        }

        public ARSessionState GetArSessionState()
        {
            // Reads the global ARSession state, not the session instance found in Awake.
            return ARSession.state;
        }

        void SurfaceSearchingCycle()
        {
            // Fires on every frame that has at least one plane, until the state leaves
            // SurfaceSearching.
            if (m_PlaneManager.trackables.count > 0) //Watch for surfaces
                SurfaceFound?.Invoke();
        }

        void ObjectPlacingCycle()
        {
            if (!TryGetTouchPosition(out Vector2 touchPosition))
                return;

            // PlaneWithinPolygon counts only hits inside a plane's detected boundary. Hits are
            // sorted nearest first, so index 0 is the closest one.
            if (m_RaycastManager.Raycast(touchPosition, s_Hits, TrackableType.PlaneWithinPolygon))
            {
                var hitPose = s_Hits[0].pose;
                // The out plane stays null when the id is not among the tracked planes.
                m_PlaneManager.trackables.TryGetTrackable(s_Hits[0].trackableId, out ARPlane hitTrackable);
                // This repeats on every frame that has a touch while the state remains
                // ObjectPlacing.
                PlaceAssetBundle(hitPose, hitTrackable);
            }
        }

        bool TryGetTouchPosition(out Vector2 touchPosition)
        {
            if (Input.touchCount > 0)
            {
                touchPosition = Input.GetTouch(0).position;
                return true;
            }

            touchPosition = default;
            return false;
        }

        private void PlaceAssetBundle(Pose hitPose, ARPlane hitTrackable)
        {
            //Instantiate the asset bundle on the spot the user selected
            var instance = m_AssetBundleHandler.InstantiateAssetBundle(hitPose.position, hitPose.rotation);

            //Rotate the instantiated object so it looks towards the user
            if (instance != null)
            {
                instance.transform.Rotate(0, 180, 0, Space.Self);

                // Raised only when instantiation succeeded. A null instance means no bundle was
                // loaded.
                AssetBundlePlaced?.Invoke();
            }
        }

        public void EnablePlaneAndPointCloudDetection(bool enabled)
        {
            // Stored so that planes detected later get the same visibility in OnPlanesChanged.
            m_VisualsEnabled = enabled;
            SetAllPlanesActive(enabled);
            SetPointCloudActive(enabled);
        }

        public void ResetAugmentedRealityImages()
        {
            Debug.LogWarning("Not implemented yet");
        }

        public void ToggleLightingSimulation(bool isOn)
        {
            m_LightEstimation.enabled = isOn;
        }

        public void ResetSession()
        {
            // Skips the reset when no ARSession was found in Awake.
            if (m_ArSession)
                m_ArSession.Reset();
        }

        void SetAllPlanesActive(bool value)
        {
            foreach (var plane in m_PlaneManager.trackables)
                plane.gameObject.SetActive(value);
        }

        void SetPointCloudActive(bool value)
        {
            foreach (var pointCloud in m_PointCloudManager.trackables)
                pointCloud.gameObject.SetActive(value);
        }

        void OnPlanesChanged(ARPlanesChangedEventArgs obj)
        {
            // Only newly added planes are hidden, and point clouds that appear later are not
            // handled here. New planes start hidden because m_VisualsEnabled begins false.
            if (!m_VisualsEnabled)
                foreach (var plane in obj.added)
                    plane.gameObject.SetActive(false);
        }

        void OnEnable()
        {
            m_PlaneManager.planesChanged += OnPlanesChanged;
        }

        void OnDisable()
        {
            m_PlaneManager.planesChanged -= OnPlanesChanged;
        }
    }
}
