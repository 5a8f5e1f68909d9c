/*
 * Holds the saved state of one snapshot: its fixed Id, the progress of its effects and animations,
 * and a SnapshotShape per string key, starting empty.
 */
using System.Collections.Generic;

namespace CalraTo.Viewer.Presentation.Snapshots.Models
{
    public class Snapshot
    {
        public Dictionary<string, SnapshotShape> SnapshotShapes { get; set; }
        public int Id { get; }
        public bool AreEffectsDone { get; set; }
        public int ActualAnimationIndex { get; set; }

        public Snapshot(int id)
        {
            SnapshotShapes = new Dictionary<string, SnapshotShape>();
            Id = id;
        }
    }
}
