/*
 * Plain value type holding an X, Y and Z position for snapshots.
 */
namespace CalraTo.Viewer.Presentation.Snapshots.Models
{
    public struct SnapshotVector3
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
    }
}
