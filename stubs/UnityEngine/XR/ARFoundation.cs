// Stand-in for AR Foundation: no AR camera here, so no session tracks, no plane or point is found and raycasts hit nothing.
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
        public static ARSessionState state => ARSessionState.Unsupported;
        public void Reset() { }
    }

    public class ARTrackable : MonoBehaviour
    {
        public TrackableId trackableId { get; internal set; }
    }
    public class ARPlane : ARTrackable { }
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

    public class ARPlaneManager : Behaviour
    {
        private readonly Dictionary<TrackableId, ARPlane> m_Planes = new Dictionary<TrackableId, ARPlane>();
        public TrackableCollection<ARPlane> trackables => new TrackableCollection<ARPlane>(m_Planes);
        public event Action<ARPlanesChangedEventArgs> planesChanged { add { } remove { } }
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
            return false;
        }
    }
}

// AR Foundation samples' LightEstimation script: it reads light from camera frames, and there are none here.
public class LightEstimation : UnityEngine.MonoBehaviour { }
