/*
 * Runs one AR viewing session as a chain of states. Start wires the buttons, takes the light
 * setting and the asset data from XrViewerConnector, and asks AssetBundleHandler to load the
 * bundle. Events from AssetBundleHandler and ArFoundationController then move the state from
 * LoadingContent to SurfaceSearching, then ObjectPlacing, then Presentation. Every change goes
 * through SetState, which raises ArStateChanged for the UI. Scale and rotation edits are added up
 * in m_Scale and m_Rotation, and OnAssetBundlePlaced applies them to each newly placed model.
 * Leaving, either by button or after a long background pause, unloads the bundle and closes the
 * viewer through the connector.
 */
using System;
using CalraTo.AR.AssetBundles;
using CalraTo.AR.Tracker;
using CalraTo.XR.Viewer;
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.AR
{
    /// <summary>
    /// Drives the AR viewer: loads the asset bundle the app hands over (XrViewerConnector), searches for a surface,
    /// places the model on a tap and lets the user edit it; the UI follows its state.
    /// </summary>
    public class ArViewerManager : MonoBehaviour
    {
        /// <summary>
        /// Scale up multiplies by 1.25 and scale down by 1/1.25 = 0.8, so one tap of each brings
        /// the model back to the same size.
        /// </summary>
        private const float SCALE_STEP = 1.25f;
        /// <summary>
        /// Degrees of yaw per rotate tap; left passes -15 and right passes 15.
        /// </summary>
        private const float ROTATION_STEP = 15f;

        #region Inspector

        [SerializeField]
        private Button m_BtnScaleAndRotate;

        [SerializeField]
        private Button m_BtnMove;

        [SerializeField]
        private Button m_BtnScaleUp;

        [SerializeField]
        private Button m_BtnScaleDown;

        [SerializeField]
        private Button m_BtnRotateLeft;

        [SerializeField]
        private Button m_BtnRotateRight;

        [SerializeField]
        private Button m_BtnDone;

        [SerializeField]
        private Toggle m_ToggleLightEstimation;

        [SerializeField]
        private Button m_BtnExit;

        #endregion Inspector

        /// <summary>
        /// Set in Start, or found in the scene by Instance if it is asked for earlier.
        /// </summary>
        private static ArViewerManager m_Instance;

        private ArFoundationController m_ArFoundationController;
        private AssetBundleHandler m_AssetBundleHandler;

        /// <summary>
        /// Product of every scale factor applied to a placed model; two scale-up taps give 1.25 ×
        /// 1.25 = 1.5625.
        /// </summary>
        private float m_Scale = 1f;
        /// <summary>
        /// Sum of the yaw degrees applied so far; two left taps give -30.
        /// </summary>
        private float m_Rotation;
        /// <summary>
        /// Stays default until the first pause, and OnApplicationPause uses that to skip the
        /// timeout check.
        /// </summary>
        private DateTimeOffset m_PausedTime;

        public CalraToArState State { get; private set; }

        public static event EventHandler<CalraToArState> ArStateChanged;
        public static event Action AssetBundleIsNull;
        public static event Action UIChangeScaleAndRotation;
        public static event Action UIEditPosition;

        public static ArViewerManager Instance
        {
            get
            {
                // Unity's bool test is false for a destroyed object as well as for null, so a
                // destroyed manager is looked up again.
                if (!m_Instance)
                    m_Instance = FindObjectOfType<ArViewerManager>();

                return m_Instance;
            }
        }

        private void Start()
        {
            m_Instance = this;
            m_ArFoundationController = FindObjectOfType<ArFoundationController>();
            m_AssetBundleHandler = AssetBundleHandler.Instance;

            m_BtnScaleAndRotate.onClick.AddListener(ChangeScaleAndRotation);
            m_BtnMove.onClick.AddListener(EditPosition);
            m_BtnScaleUp.onClick.AddListener(() => ScaleModel(SCALE_STEP));
            m_BtnScaleDown.onClick.AddListener(() => ScaleModel(1f / SCALE_STEP));
            m_BtnRotateLeft.onClick.AddListener(() => RotateModel(-ROTATION_STEP));
            m_BtnRotateRight.onClick.AddListener(() => RotateModel(ROTATION_STEP));
            m_BtnDone.onClick.AddListener(() => SetState(CalraToArState.Presentation));
            m_BtnExit.onClick.AddListener(() => ExitViewer());

            // Raised before the connector is read, so the UI gets a state even when there is
            // nothing to load.
            SetState(CalraToArState.Initializing);

            var connector = XrViewerConnector.Instance;
            // isOn is set before the listener is added, so this start-up value is not written back
            // to the connector.
            m_ToggleLightEstimation.isOn = connector?.LightEstimation ?? false;
            m_ArFoundationController.ToggleLightingSimulation(m_ToggleLightEstimation.isOn);
            m_ToggleLightEstimation.onValueChanged.AddListener(ToggleLightEstimation);

            // Without data the state stays Initializing and only AssetBundleIsNull is raised.
            if (connector?.Data == null)
            {
                Debug.LogError("[AR Viewer]: No asset to show.");
                AssetBundleIsNull?.Invoke();
                return;
            }

            SetState(CalraToArState.LoadingContent);
            // The result comes back through the AssetBundleLoaded event to OnAssetBundleLoaded.
            m_AssetBundleHandler.LoadAssetBundle(new AssetBundleInfo(connector.Data.FilePath, connector.Data.AssetBundleName, connector.Data.AssetVersion));
        }

        /// <summary>
        /// Raises the event even when the state is unchanged.
        /// </summary>
        private void SetState(CalraToArState state)
        {
            State = state;
            Debug.Log($"[AR Viewer]: {state}");
            ArStateChanged?.Invoke(this, state);
        }

        #region Model editing

        public void ChangeScaleAndRotation()
        {
            SetState(CalraToArState.PresentationEditing);
            UIChangeScaleAndRotation?.Invoke();
        }

        /// <summary>
        /// The model is taken away and placed again where the user taps, keeping its scale and rotation.
        /// </summary>
        public void EditPosition()
        {
            // After placement, OnAssetBundlePlaced applies m_Scale and m_Rotation to the new
            // instance.
            UIEditPosition?.Invoke();
            m_AssetBundleHandler.DestroyAssetBundleInstance();
            SetState(CalraToArState.ObjectPlacing);
        }

        public void ScaleModel(float factor)
        {
            var model = m_AssetBundleHandler.GetPresentationObject();
            // Taps made while no model exists are dropped and are not added to m_Scale.
            if (model == null)
                return;

            m_Scale *= factor;
            model.transform.localScale = model.transform.localScale * factor;
        }

        public void RotateModel(float degrees)
        {
            var model = m_AssetBundleHandler.GetPresentationObject();
            if (model == null)
                return;

            m_Rotation += degrees;
            // Multiplying on the right turns the model about its own up axis, the same turn Rotate
            // with Space.Self makes on placement.
            m_AssetBundleHandler.UpdateInstantiatedBundlePositionAndRotation(model.transform.position, model.transform.rotation * Quaternion.Euler(0, degrees, 0));
        }

        #endregion Model editing

        public void ToggleLightEstimation(bool isOn)
        {
            m_ArFoundationController.ToggleLightingSimulation(isOn);

            // Stored on the connector so that the next Start reads it at the toggle set-up.
            if (XrViewerConnector.Instance != null)
                XrViewerConnector.Instance.LightEstimation = isOn;
        }

        /// <summary>
        /// Leaves the viewer; the app records the time spent in it (ended at the forced end time, if given).
        /// </summary>
        public void ExitViewer(string forcedEndTime = null)
        {
            // The bundle is unloaded first; the viewer is closed only if a connector exists.
            m_AssetBundleHandler.UnloadAssetBundle();
            XrViewerConnector.Instance?.CloseXrViewer(forcedEndTime);
        }

        #region Events

        private void OnAssetBundleLoaded(object sender, bool isError)
        {
            // On error the state stays LoadingContent.
            if (isError)
                AssetBundleIsNull?.Invoke();
            else
                SetState(CalraToArState.SurfaceSearching);
        }

        private void OnSurfaceFound()
        {
            // Only the first surface found moves the state on; later finds during placing or
            // presentation change nothing.
            if (State == CalraToArState.SurfaceSearching)
                SetState(CalraToArState.ObjectPlacing);
        }

        private void OnAssetBundlePlaced()
        {
            // Example: after two scale-up taps and one right tap, the new model is scaled by
            // 1.5625 and turned 15° about its own up axis.
            var model = m_AssetBundleHandler.GetPresentationObject();
            model.transform.localScale = model.transform.localScale * m_Scale;
            model.transform.Rotate(0, m_Rotation, 0, Space.Self);

            SetState(CalraToArState.Presentation);
        }

        // The meeting closes by itself when the app stays in the background longer than the setting allows, as on the files screen.
        private void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                // Going to the background only records the time; the check runs on resume.
                m_PausedTime = DateTimeOffset.Now;
                return;
            }

            // Missing connector or 0 minutes turns the auto-close off.
            var minutes = XrViewerConnector.Instance?.AutoCloseMeetingMinutes ?? 0;
            // With a 10-minute setting, a 12-minute pause closes the viewer and passes the pause
            // start, as text, as the end time.
            if (minutes > 0 && m_PausedTime != default && m_PausedTime.AddMinutes(minutes) < DateTimeOffset.Now)
                ExitViewer(m_PausedTime.ToString());
        }

        /// <summary>
        /// Unity runs OnEnable before Start, so the events raised by the load started in Start are
        /// caught.
        /// </summary>
        private void OnEnable()
        {
            AssetBundleHandler.AssetBundleLoaded += OnAssetBundleLoaded;
            ArFoundationController.SurfaceFound += OnSurfaceFound;
            ArFoundationController.AssetBundlePlaced += OnAssetBundlePlaced;
        }

        /// <summary>
        /// Unsubscribes from the static events so that they do not keep calling a disabled manager.
        /// </summary>
        private void OnDisable()
        {
            AssetBundleHandler.AssetBundleLoaded -= OnAssetBundleLoaded;
            ArFoundationController.SurfaceFound -= OnSurfaceFound;
            ArFoundationController.AssetBundlePlaced -= OnAssetBundlePlaced;
        }

        #endregion Events
    }
}
