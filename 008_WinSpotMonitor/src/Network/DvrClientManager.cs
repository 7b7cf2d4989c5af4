/*
 * Caches one DvrClient per recorder, keyed by the recorder's UniqueId, in a concurrent dictionary.
 * A missing client is built as a cloud client or a direct client, and its status events are
 * forwarded as this manager's ConnectionStatusChanged. Removing or reporting a change drops the
 * cached client, unhooks it and stops it, so the next request builds a fresh one from the
 * recorder's current settings.
 */
using System;
using System.Collections.Concurrent;
using LandaTia.Core;
using LandaTia.Core.Exec;
using LandaTia.WebClient;
using WinSpotMonitor.Model;
using WinSpotMonitor.Network.Interfaces;

namespace WinSpotMonitor.Network
{
    /// <summary>
    /// Keeps one client per recorder: through the cloud for a cloud recorder, else straight to its
    /// address. A changed recorder gets a new client.
    /// </summary>
    public class DvrClientManager : IDvrClientManager
    {
        private readonly IDeviceClientFactory clientFactory;
        private readonly IReactor reactor;
        private readonly Uri cloudUrl;
        private readonly ConcurrentDictionary<string, DvrClient> clients = new ConcurrentDictionary<string, DvrClient>();

        public DvrClientManager(IDeviceClientFactory clientFactory, IReactor reactor, Uri cloudUrl)
        {
            this.clientFactory = clientFactory;
            this.reactor = reactor;
            this.cloudUrl = cloudUrl;
        }

        public event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged;

        public IDvrClient GetDvrClient(Dvr dvr)
        {
            // A recorder whose settings changed but whose UniqueId did not keeps getting its old
            // client until ReportDvrChanged or RemoveDvrClient is called.
            return clients.GetOrAdd(dvr.UniqueId(), id =>
            {
                // A cloud recorder is reached through the cloud URL with its cloud and company
                // ids. Any other recorder is reached at its host, port, HTTPS choice and
                // credentials.
                IWebServiceClient webClient = dvr.IsFromCloud
                    ? clientFactory.CreateCloudClient(cloudUrl, dvr.CloudId, dvr.CompanyId)
                    : clientFactory.CreateDirectClient(dvr.HostName, dvr.Port, dvr.SecureHttp, dvr.Credentials);
                var client = new DvrClient(dvr, webClient);
                client.ConnectionStatusChanged += OnConnectionStatusChanged;
                return client;
            });
        }

        public IWebServiceClient GetWebServiceClient(Dvr dvr)
        {
            return GetDvrClient(dvr).WebServiceClient;
        }

        public void ReportDvrChanged(Dvr dvr)
        {
            // Dropping the client is enough, since GetDvrClient rebuilds it on the next request.
            RemoveDvrClient(dvr);
        }

        public void RemoveDvrClient(Dvr dvr)
        {
            DvrClient client;
            // An unknown recorder is ignored.
            if (clients.TryRemove(dvr.UniqueId(), out client))
            {
                // Unhooking first stops the removed client from reporting through this manager.
                // Stop then cancels its outstanding requests.
                client.ConnectionStatusChanged -= OnConnectionStatusChanged;
                client.Stop();
            }
        }

        private void OnConnectionStatusChanged(object sender, ConnectionStatusEventArgs e)
        {
            // Each client event is re-raised through EventNotifier together with the reactor,
            // keeping the original event args.
            EventNotifier.NotifyEvent(reactor, this, ConnectionStatusChanged, e);
        }
    }
}
