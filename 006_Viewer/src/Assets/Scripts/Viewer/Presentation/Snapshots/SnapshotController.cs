/*
 * Keeps snapshots in memory, keyed by their Id.
 */
using CalraTo.Viewer.Presentation.Snapshots.Models;
using System.Collections.Generic;

namespace CalraTo.Viewer.Presentation.Snapshots
{
    public class SnapshotController : ISnapshotController
    {
        private Dictionary<int, Snapshot> m_Snapshots { get; set; }

        public SnapshotController()
        {
            m_Snapshots = new Dictionary<int, Snapshot>();
        }

        public Snapshot GetSnapshot(int snapshotId)
        {
            // An unknown Id returns null rather than throwing.
            if (m_Snapshots.ContainsKey(snapshotId))
                return m_Snapshots[snapshotId];
            return null;
        }

        public void SetSnapshot(Snapshot snapshot)
        {
            // A null snapshot is ignored; a snapshot whose Id is already stored replaces the
            // earlier one.
            if (snapshot == null)
                return;
            m_Snapshots[snapshot.Id] = snapshot;
        }
    }
}
