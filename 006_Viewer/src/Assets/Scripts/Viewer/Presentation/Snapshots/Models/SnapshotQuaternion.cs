/*
 * Plain value type carrying the four components of a rotation for storing in a snapshot.
 */
namespace CalraTo.Viewer.Presentation.Snapshots.Models
{
    public struct SnapshotQuaternion
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public float W { get; set; }
    }
}
