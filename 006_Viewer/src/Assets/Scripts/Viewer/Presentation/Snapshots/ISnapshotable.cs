/*
 * Objects that update their snapshot and apply one by id, reporting the result as a bool.
 */
namespace CalraTo.Viewer.Presentation.Snapshots
{
    public interface ISnapshotable
    {
        void UpdateSnapshot();
        bool ApplySnapshot(int snapshotId);
    }
}
