/*
 * Coordinates periodic synchronization of registered ISynchronizable objects. Registration adds an
 * object to a lock-guarded list and, by default, syncs it at once. StartSyncTimer launches a loop
 * that syncs every registered object not already busy, then waits the interval on the cancellation
 * token's wait handle. StopSyncTimer cancels that token and clears the task, and the next start
 * creates a fresh token source, since a cancelled one stays cancelled. The static OnSyncChanged
 * event reports true when a sync begins and false when it ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DependencyInjectionFramework;
using CalraTo.Data;
using CalraTo.Http;
using CalraTo.SyncManagement.Interfaces;
using CalraTo.UserManagement;
using UnityEngine;

namespace CalraTo.SyncManagement
{
	public class SyncManager : BaseInjectingObject, ISyncManager
	{
        #region Static variables

        /// <summary>
        /// Default interval in milliseconds.
        /// </summary>
        private const int SYNC_TIMER_TIME = 600000; // 10 minutes
		#endregion

		#region Events

		public static event EventHandler<bool> OnSyncChanged;

		#endregion

		public override void InitializeDependencies()
		{
		}

		#region Private variables

        private readonly object m_ThreadLock = new object();
		/// <summary>
		/// Changed under m_ThreadLock, and SyncAsync also holds the lock while it starts the tasks.
		/// </summary>
		private List<ISynchronizable> m_SynchronizableObjects { get; set; }
		private bool m_IsCanceling { get; set; }
		private Task m_SyncTimerTask { get; set; }
		/// <summary>
		/// Last requested interval. SyncData restarts with it and uses the default when no timer
		/// has started yet.
		/// </summary>
		private int? m_SyncTime { get; set; }

		/// <summary>
		/// Becomes false as soon as StopSyncTimer clears the task, even while the old loop is still
		/// finishing a sync.
		/// </summary>
		public bool IsRunning => m_SyncTimerTask != null;

		private CancellationToken m_CancellationToken { get; set; }
		private CancellationTokenSource m_CancellationSource { get; set; }

		#endregion

		#region Constructor

		public SyncManager()
		{
			m_SynchronizableObjects = new List<ISynchronizable>();
			m_CancellationSource = new CancellationTokenSource();
			m_CancellationToken = m_CancellationSource.Token;
		}

		#endregion

		#region Sync

		/// <summary>
		/// Null and already registered objects are ignored. With forceSync the object syncs right
		/// away, and the finally block ensures OnSyncChanged(false) follows even when that sync
		/// throws.
		/// </summary>
		public async void RegisterSynchronizableObject(ISynchronizable synchronizable, bool forceSync = true)
		{
			if (synchronizable == null)
			{
				return;
			}
			if (m_SynchronizableObjects.Contains(synchronizable))
			{
				return;
			}
			lock (m_ThreadLock)
			{
				m_SynchronizableObjects.Add(synchronizable);
			}

			if (forceSync)
			{
				OnSyncChanged?.Invoke(this, true);

				try
				{
					await synchronizable.SyncDataAsync();
				}
				finally
				{
					OnSyncChanged?.Invoke(this, false);
				}
			}
		}

		public void UnregisterSynchronizableObject(ISynchronizable synchronizable)
		{
			lock (m_ThreadLock)
			{
				if (m_SynchronizableObjects.Contains(synchronizable))
				{
					m_SynchronizableObjects.Remove(synchronizable);
				}
			}
		}

		/// <summary>
		/// Objects already syncing are skipped, so runs don't overlap. Tasks start inside the lock
		/// but are awaited outside it. For example, with three objects and one busy, two tasks run
		/// and the log reads "Syncing 2 items".
		/// </summary>
		private async Task SyncAsync()
		{
			OnSyncChanged?.Invoke(this, true);

			var tasks = new List<Task>();
			
			lock (m_ThreadLock)
			{
				foreach (var synchronizable in m_SynchronizableObjects)
				{
					if (synchronizable.IsSyncing()) continue;

					tasks.Add(synchronizable.SyncDataAsync());
				}
			}

			string itemStr = tasks.Count == 1 ? "item" : "items";
			Debug.Log($"[{GetType().Name}]: Syncing {tasks.Count} {itemStr}.");

			// A failure in any task is logged and swallowed, so OnSyncChanged(false) still fires
			// and the timer loop carries on.
			try
			{
				await Task.WhenAll(tasks);
				Debug.Log("SyncManager: Synced all");
			}
			catch (Exception e)
			{
				Debug.LogError($"[{GetType().Name}]: Sync failed ({e.Message}).");
			}

			OnSyncChanged?.Invoke(this, false);
		}
		#endregion

		#region SyncTimer

		public void StartSyncTimer()
		{
			StartSyncTimer(SYNC_TIMER_TIME);
		}

		public void StartSyncTimer(int time)
		{
			m_SyncTime = time;
			// If a timer is already running, only the stored interval changes; the running loop
			// keeps the interval it started with.
			if (IsRunning) return;

			m_IsCanceling = false;
			// A token cancelled by StopSyncTimer cannot be reset, so a new source is made for the
			// new loop.
			if (m_CancellationToken.IsCancellationRequested)
			{
				m_CancellationSource = new CancellationTokenSource();
				m_CancellationToken = m_CancellationSource.Token;
			}

			m_SyncTimerTask = SyncTaskAsync(time);
		}

		/// <summary>
		/// Each pass syncs first and then waits. WaitOne returns early once the token is cancelled,
		/// so a stop ends the wait and the loop exits on its next check. The wait runs through
		/// StartNew, off the caller's thread.
		/// </summary>
		private async Task SyncTaskAsync(int miliseconds)
		{
			var factory = new TaskFactory(m_CancellationToken);
			while (true)
			{
				if (m_IsCanceling || factory.CancellationToken.IsCancellationRequested)
				{
					break;
				}
				
				await SyncAsync();
				await factory.StartNew(() => factory.CancellationToken.WaitHandle.WaitOne(miliseconds));
			}
		}

		/// <summary>
		/// Cancelling wakes the waiting loop. Clearing the task right away lets a following
		/// StartSyncTimer begin a new loop.
		/// </summary>
		public void StopSyncTimer()
		{
			if (m_IsCanceling) return;
			if (!IsRunning) return;
			lock (m_ThreadLock)
			{
				m_IsCanceling = true;
			}

			m_CancellationSource.Cancel();
			lock (m_ThreadLock)
			{
				m_IsCanceling = false;
				m_SyncTimerTask = null;
			}
		}
		#endregion

		/// <summary>
		/// Does nothing while any object is syncing. Otherwise it restarts the timer, which syncs
		/// at once because the loop syncs before it waits.
		/// </summary>
		public void SyncData()
		{
			if (IsSyncing()) return;

			StopSyncTimer();

			StartSyncTimer(m_SyncTime ?? SYNC_TIMER_TIME);

		}

		public bool IsSyncing()
		{
			bool isSyncing = false;
			foreach (var synchronizableObject in m_SynchronizableObjects)
			{
				if (synchronizableObject.IsSyncing())
				{
					isSyncing = true;
					break;
				}
			}

			return isSyncing;
		}
	}
}
