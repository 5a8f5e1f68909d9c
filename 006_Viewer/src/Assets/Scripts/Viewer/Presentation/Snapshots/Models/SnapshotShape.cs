/*
 * Value type holding one shape's saved position, rotation, alpha, active flag and animation
 * progress inside a Snapshot.
 */
namespace CalraTo.Viewer.Presentation.Snapshots.Models
{
    public struct SnapshotShape
    {
        public SnapshotVector3 Position { get; set; }
        public SnapshotQuaternion Rotation { get; set; }
        public float Alpha { get; set; }
        public bool IsActive { get; set; }
        public bool AreEffectsDone { get; set; }
        public int ActualAnimationIndex { get; set; }
    }
}
