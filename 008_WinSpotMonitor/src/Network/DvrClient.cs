/*
 * Pairs a recorder with its web service client and tracks the connection's health through version
 * requests. GetVersion fetches the version path, unwraps the JSON content string and parses it.
 * Success marks the connection Valid, and any failure marks it Error before rethrowing. Status
 * events fire only on a change. Stop cancels every request made with this client's token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using LandaTia.Core;
using LandaTia.WebClient;
using Newtonsoft.Json;
using WinSpotMonitor.Model;
using WinSpotMonitor.Network.Interfaces;

namespace WinSpotMonitor.Network
{
    /// <summary>
    /// A recorder's web service client and the status of its connection, which GetVersion
    /// updates.
    /// </summary>
    public class DvrClient : IDvrClient
    {
        private const string VersionPath = "/version";

        /// <summary>
        /// One source for the client's lifetime; once Stop cancels it, it is never replaced.
        /// </summary>
        private readonly CancellationTokenSource cancelSource = new CancellationTokenSource();
        /// <summary>
        /// Starts at the enum's default value until the first GetVersion completes.
        /// </summary>
        private WinSpotMonitor.ConnectionStatus connectionStatus;

        public DvrClient(Dvr dvr, IWebServiceClient webServiceClient)
        {
            Dvr = dvr;
            WebServiceClient = webServiceClient;
        }

        public event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged;

        public Dvr Dvr { get; private set; }

        public IWebServiceClient WebServiceClient { get; private set; }

        public ConnectionType ConnectionType
        {
            get { return WebServiceClient.ConnectionType; }
        }

        public WinSpotMonitor.ConnectionStatus ConnectionStatus
        {
            get { return connectionStatus; }
        }

        public async Task<Version> GetVersion()
        {
            try
            {
                string json = await WebClientUtils.GetResponseString(WebServiceClient, RequestType.ApiCall, VersionPath, cancelSource.Token);
                // The content string is parsed by the Version constructor, so "3.2.1" gives major
                // 3, minor 2, build 1. A malformed string throws and lands in the catch.
                Version version = new Version(JsonConvert.DeserializeObject<CloudContent<string>>(json).Content);
                SetStatus(WinSpotMonitor.ConnectionStatus.Valid);
                return version;
            }
            catch (Exception)
            {
                // Cancellation, transport, JSON and parse failures all count as Error, and the
                // exception still reaches the caller.
                SetStatus(WinSpotMonitor.ConnectionStatus.Error);
                throw;
            }
        }

        public void Stop()
        {
            cancelSource.Cancel();
        }

        private void SetStatus(WinSpotMonitor.ConnectionStatus status)
        {
            // Repeated results with the same status raise no event; for example, two successes in
            // a row notify once.
            if (connectionStatus != status)
            {
                connectionStatus = status;
                EventNotifier.NotifyEvent(this, ConnectionStatusChanged, new ConnectionStatusEventArgs(Dvr, status));
            }
        }
    }
}
