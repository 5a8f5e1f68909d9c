/*
 * Pings the server on a timer that can be started and stopped, or once on demand.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace CalraTo.Http
{
    public interface IPingToServerController
    {
        void StartPingTimer();
        void StopPingTimer();
        Task PingToServerManually();
        void Dispose();
    }
}
