/*
 * Keeps registered ISynchronizable objects, syncs on demand or on a timer with an optional
 * interval, and reports whether a sync is running.
 */
using CalraTo.SyncManagement.Interfaces;

namespace CalraTo.SyncManagement
{
    public interface ISyncManager
    {
        void RegisterSynchronizableObject(ISynchronizable synchronizable, bool forceSync = true);
        void UnregisterSynchronizableObject(ISynchronizable synchronizable);
        void StartSyncTimer(int time);
        void StartSyncTimer();
        void StopSyncTimer();
        void SyncData();
        bool IsSyncing();
    }
}
