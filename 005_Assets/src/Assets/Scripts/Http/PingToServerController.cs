/*
 * Runs a repeating ping to the server through the API manager. Each pass of the loop pings, then
 * blocks a pool thread on the cancellation handle for up to ten seconds, and repeats until
 * cancelled. StopPingTimer cancels the shared token source and clears the stored task, and the
 * next start replaces a cancelled source with a fresh one. A manual ping restarts a running loop
 * so the next ping happens at once, or pings a single time when no loop exists.
 */
using DependencyInjectionFramework;
using CalraTo.Api;
using System;
using System.Threading;
using Debug = UnityEngine.Debug;
using Task = System.Threading.Tasks.Task;

namespace CalraTo.Http
{
    public class PingToServerController : BaseInjectingObject, IPingToServerController
    {
        private const int PING_TIMER_TIME = 10000; // 10 seconds

        private bool m_IsCanceling = false;

        private object m_ThreadLock = new object();
        private Task m_PingToServerTask;
        private CancellationTokenSource m_CancellationSource;
        private CancellationToken m_CancellationToken;
        private IApiManager m_ApiManager;

        public PingToServerController()
        {
            m_CancellationSource = new CancellationTokenSource();
            m_CancellationToken = m_CancellationSource.Token;
        }

        public override void InitializeDependencies()
        {
            InjectDependencies<IApiManager>();
            m_ApiManager = Dependencies<IApiManager>();
        }

        public void StartPingTimer()
        {
            // Only one loop at a time: while a task is stored, further calls do nothing.
            if (m_PingToServerTask == null)
                m_PingToServerTask = StartPingTimer(PING_TIMER_TIME);
        }

        public void StopPingTimer()
        {
            // Returns early when no loop was started or when a stop is already under way.
            if (m_IsCanceling || m_PingToServerTask == null)
                return;

            lock (m_ThreadLock)
            {
                m_IsCanceling = true;
            }

            // Cancelling also signals the token's wait handle, which ends the current ten-second
            // wait early so the loop can see the cancellation and exit.
            m_CancellationSource.Cancel();

            lock (m_ThreadLock)
            {
                m_IsCanceling = false;
                m_PingToServerTask = null;
            }
        }

        public async Task PingToServerManually()
        {
            if (m_PingToServerTask != null)
            {
                StopPingTimer();
                // Restarting runs the loop's first ping straight away, and that ping serves as the
                // manual one.
                StartPingTimer();
            }
            else
            {
                await PingToServer();
            }
        }

        private async Task StartPingTimer(int milliseconds)
        {
            // A source cancelled by an earlier stop stays cancelled, so a new one is made here;
            // without it a restarted loop would exit on its first check.
            if (m_CancellationToken.IsCancellationRequested)
            {
                m_CancellationSource = new CancellationTokenSource();
                m_CancellationToken = m_CancellationSource.Token;
            }

            var factory = new System.Threading.Tasks.TaskFactory(m_CancellationToken);

            while (true)
            {
                if (m_IsCanceling || factory.CancellationToken.IsCancellationRequested)
                    break;

                await PingToServer();

                // WaitOne returns after the interval or as soon as the token is cancelled,
                // whichever comes first.
                await factory.StartNew(() => { factory.CancellationToken.WaitHandle.WaitOne(milliseconds); });
            }
        }

        private async Task PingToServer()
        {
            await m_ApiManager.PingToServer();
        }

        public void Dispose()
        {
            StopPingTimer();
        }
    }
}
