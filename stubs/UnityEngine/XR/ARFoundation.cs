// Stand-in for AR Foundation: no AR camera here. The planes found are the device's surfaces the player gives (ARDevice);
// a raycast from a screen point hits them along the ray of a camera with a 60° vertical field of view. No point cloud.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.XR.ARSubsystems
{
    [Flags] public enum TrackableType { None = 0, PlaneWithinPolygon = 1, PlaneWithinBounds = 2, PlaneWithinInfinity = 4, FeaturePoint = 32 }

    public struct TrackableId : IEquatable<TrackableId>
    {
        public ulong subId1, subId2;
        public bool Equals(TrackableId o) => subId1 == o.subId1 && subId2 == o.subId2;
        public override bool Equals(object o) => o is TrackableId t && Equals(t);
        public override int GetHashCode() => HashCode.Combine(subId1, subId2);
    }
}

namespace UnityEngine.XR.ARFoundation
{
    using ARSubsystems;

    public enum ARSessionState { None, Unsupported, CheckingAvailability, NeedsInstall, Installing, Ready, SessionInitializing, SessionTracking }

    public class ARSession : Behaviour
    {
        /// <summary>
        /// The state is fixed at Unsupported in this stub, while in AR Foundation it follows the
        /// device's availability check and the running session.
        /// </summary>
        public static ARSessionState state => ARSessionState.Unsupported;
        /// <summary>
        /// Reset does nothing here, while AR Foundation restarts the session and drops the
        /// trackables it found.
        /// </summary>
        public void Reset() { }
    }

    public class ARTrackable : MonoBehaviour
    {
        public TrackableId trackableId { get; internal set; }
    }
    public class ARPlane : ARTrackable
    {
        public Vector3 center { get; internal set; }
        public Vector2 size { get; internal set; }
    }
    public class ARPointCloud : ARTrackable { }

    public struct TrackableCollection<T> : IEnumerable<T> where T : ARTrackable
    {
        private readonly Dictionary<TrackableId, T> m_Items;
        internal TrackableCollection(Dictionary<TrackableId, T> items) { m_Items = items; }
        public int count => m_Items.Count;
        public bool TryGetTrackable(TrackableId id, out T trackable) => m_Items.TryGetValue(id, out trackable);
        public IEnumerator<T> GetEnumerator() => m_Items.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct ARPlanesChangedEventArgs
    {
        public List<ARPlane> added { get; set; }
    }

    public class ARPlaneManager : MonoBehaviour
    {
        private readonly Dictionary<TrackableId, ARPlane> m_Planes = new Dictionary<TrackableId, ARPlane>();
        public TrackableCollection<ARPlane> trackables => new TrackableCollection<ARPlane>(m_Planes);
        public event Action<ARPlanesChangedEventArgs> planesChanged;

        // Each frame the surfaces of the device not yet tracked become planes (children of this object).
        private void Update()
        {
            var added = new List<ARPlane>();
            foreach (var (id, center, size) in ARDevice.Surfaces)
            {
                if (m_Planes.ContainsKey(id)) continue;
                var plane = new GameObject("ARPlane " + id.subId1).AddComponent<ARPlane>();
                plane.transform.SetParent(transform, false);
                plane.transform.position = center;
                plane.trackableId = id; plane.center = center; plane.size = size;
                m_Planes[id] = plane;
                added.Add(plane);
            }
            if (added.Count > 0) planesChanged?.Invoke(new ARPlanesChangedEventArgs { added = added });
        }
    }

    public class ARPointCloudManager : Behaviour
    {
        private readonly Dictionary<TrackableId, ARPointCloud> m_Clouds = new Dictionary<TrackableId, ARPointCloud>();
        public TrackableCollection<ARPointCloud> trackables => new TrackableCollection<ARPointCloud>(m_Clouds);
    }

    public struct ARRaycastHit
    {
        public Pose pose { get; set; }
        public TrackableId trackableId { get; set; }
    }

    public class ARRaycastManager : Behaviour
    {
        public bool Raycast(Vector2 screenPoint, List<ARRaycastHit> hitResults, TrackableType trackableTypes = TrackableType.PlaneWithinPolygon)
        {
            hitResults.Clear();
            var planes = GetComponent<ARPlaneManager>() ?? FindObjectOfType<ARPlaneManager>();
            // Only PlaneWithinPolygon gives hits in this stub, so a request for feature points or
            // plane bounds alone returns false. AR Foundation tests each type asked for.
            if (planes == null || (trackableTypes & TrackableType.PlaneWithinPolygon) == 0) return false;
            var camera = Camera.main ? Camera.main.transform : null;
            Vector3 origin = camera ? camera.position : Vector3.zero;
            float f = Mathf.Sin(30f * Mathf.Deg2Rad) / Mathf.Cos(30f * Mathf.Deg2Rad) * 2f / Screen.height;
            var ray = new Vector3((screenPoint.x - Screen.width / 2f) * f, (screenPoint.y - Screen.height / 2f) * f, 1f);
            if (camera) ray = camera.rotation * ray;
            foreach (var plane in planes.trackables)
            {
                float t = Mathf.Abs(ray.y) < 1e-6f ? -1f : (plane.center.y - origin.y) / ray.y;
                var p = origin + ray * t;
                if (t > 0f && Mathf.Abs(p.x - plane.center.x) <= plane.size.x / 2f && Mathf.Abs(p.z - plane.center.z) <= plane.size.y / 2f)
                    hitResults.Add(new ARRaycastHit { pose = new Pose(p, Quaternion.identity), trackableId = plane.trackableId });
            }
            hitResults.Sort((a, b) => (a.pose.position - origin).magnitude.CompareTo((b.pose.position - origin).magnitude));
            return hitResults.Count > 0;
        }
    }
}

// AR Foundation samples' LightEstimation script: it reads light from camera frames, and there are none here.
public class LightEstimation : UnityEngine.MonoBehaviour { }
