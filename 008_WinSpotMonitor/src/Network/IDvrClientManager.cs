using System;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using WinSpotMonitor.Model;
using WinSpotMonitor.Network.Interfaces;
using log4net;
using LandaTia.Core;
using LandaTia.WebClient;

namespace WinSpotMonitor.Network
{
    /// <summary>
    /// Manages connections to DVRs.
    /// </summary>
    public interface IDvrClientManager
    {
        /// <summary>
        /// Retrieves a client for a DVR.
        /// </summary>
        /// <param name="dvr"></param>
        /// <returns>A client for the DVR, or null.</returns>
        IDvrClient GetDvrClient(Dvr dvr);

        /// <summary>
        /// Lets the manager know a DVR has changed, so it can try to reconnect.
        /// </summary>
        /// <param name="dvr"></param>
        void ReportDvrChanged(Dvr dvr);

        /// <summary>
        /// Event that occurs when the connection status of a dvr changes.
        /// </summary>
        event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged;

        /// <summary>
        /// Removes a DVR Client from the manager.  Disposes of it.
        /// </summary>
        /// <param name="dvr"></param>
        void RemoveDvrClient(Dvr dvr);

		/// <summary>
		/// Returns the IWebServiceClient for the requested DVR.
		/// </summary>
		/// <param name="dvr"></param>
		/// <returns></returns>
		IWebServiceClient GetWebServiceClient(Dvr dvr);
	}
}
