/*
 * Fetches a stored snapshot by id and applies a given snapshot.
 */
using CalraTo.Viewer.Presentation.Snapshots.Models;

namespace CalraTo.Viewer.Presentation.Snapshots
{
    public interface ISnapshotController
    {
        Snapshot GetSnapshot(int snapshotId);
        void SetSnapshot(Snapshot snapshot);
    }
}
