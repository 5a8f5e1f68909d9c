// Stand-in for the AR device's view of the room: the flat surfaces its camera would find, given by the player
// (`plane X Y Z [WIDTH DEPTH]`: a horizontal surface centred there, in metres) and taps on its screen (`tap X Y`, pixels).
using System.Collections.Generic;
using UnityEngine.XR.ARSubsystems;

namespace UnityEngine.XR.ARFoundation
{
    public static class ARDevice
    {
        private static readonly List<(TrackableId, Vector3, Vector2)> s_Surfaces = new List<(TrackableId, Vector3, Vector2)>();

        internal static (TrackableId, Vector3, Vector2)[] Surfaces { get { lock (s_Surfaces) return s_Surfaces.ToArray(); } }

        public static void AddSurface(Vector3 center, Vector2 size)
        {
            lock (s_Surfaces) s_Surfaces.Add((new TrackableId { subId1 = (ulong)s_Surfaces.Count + 1 }, center, size));
        }

        public static void Clear() { lock (s_Surfaces) s_Surfaces.Clear(); }
    }
}
