using System;
using System.Threading.Tasks;
using LandaTia.WebClient;
using WinSpotMonitor.Model;

namespace WinSpotMonitor.Network.Interfaces
{
    /// <summary>
    /// Handles access to a DVR, including caching of access.
    /// </summary>
    public interface IDvrClient
    {
        /// <summary>
        /// The DVR this client has.
        /// </summary>
        Dvr Dvr { get; }

        /// <summary>
        /// The web service client the client is using to connect to the DVR.
        /// </summary>
        IWebServiceClient WebServiceClient { get; }

        /// <summary>
        /// The type of connection used to connect to the DVR.
        /// </summary>
        ConnectionType ConnectionType { get; }

        /// <summary>
        /// The connection status for this DVR.
        /// </summary>
        WinSpotMonitor.ConnectionStatus ConnectionStatus { get; }

        /// <summary>
        /// Invoked when the connection status changes.
        /// </summary>
        event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged;

        /// <summary>
        /// Returns the DVR version.
        /// </summary>
        /// <remarks>
        /// The first access of this will cache the result for future access.
        /// </remarks>
        /// <returns>Version of DVR.</returns>
        Task<Version> GetVersion();

        /// <summary>
        /// Stops all communication with the DVR.
        /// </summary>
        void Stop();
    }
}
