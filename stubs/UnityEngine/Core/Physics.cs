// Stand-in for the Unity engine: rays and Physics.Raycast. No projection is set up (world coordinates stand for screen
// points): a ray hits the enabled box colliders of active objects whose box, seen along the ray, holds its origin.

namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity);

        // The nearest box along the ray; of boxes at one depth, the one made last.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            BoxCollider best = null;
            foreach (var box in Object.FindObjectsOfType<BoxCollider>())
            {
                if (!box.enabled) continue;
                var t = box.transform;
                Vector3 c = t.position, half = Vector3.Scale(t.lossyScale, box.size) * 0.5f;
                if (System.Math.Abs(ray.origin.x - c.x) > System.Math.Abs(half.x) || System.Math.Abs(ray.origin.y - c.y) > System.Math.Abs(half.y)) continue;
                if (c.z - ray.origin.z > maxDistance) continue;
                if (best == null || c.z <= best.transform.position.z) best = box;
            }
            if (best == null) return false;
            hitInfo = new RaycastHit { collider = best };
            return true;
        }
    }
}
