/*
 * Carries a recorder and its new connection status to handlers; both are set once in the
 * constructor and read-only afterwards.
 */
using System;
using WinSpotMonitor.Model;

namespace WinSpotMonitor.Network
{
    public class ConnectionStatusEventArgs : EventArgs
    {
        public ConnectionStatusEventArgs(Dvr dvr, WinSpotMonitor.ConnectionStatus status)
        {
            Dvr = dvr;
            Status = status;
        }

        public Dvr Dvr { get; private set; }

        public WinSpotMonitor.ConnectionStatus Status { get; private set; }
    }
}
