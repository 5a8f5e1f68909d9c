/*
 * Carries one stored LogModel to OnLogAdded handlers.
 */
using System;
using CalraTo.LogManagement.Models;

namespace CalraTo.LogManagement
{
    public class LogEventArgs : EventArgs
    {
        public LogModel Log { get; private set; }

        public LogEventArgs(LogModel log)
        {
            Log = log;
        }
    }
}
