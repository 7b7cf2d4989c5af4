/*
 * Fetches one recorder's permission tags and reports the outcome as a DvrInfo.
 * RetrieveDvrPermissionsAsync requests the permissions path and marks the status Error if the
 * request throws. When a response arrives, ParseResponse deserializes it as a CloudContent list of
 * strings and writes the list onto the given Dvr as a read-only collection. The caller always gets
 * a DvrInfo: the one from ParseResponse when there was a response, otherwise a new one that
 * carries only a status and no Dvr.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using LandaTia.WebClient;
using WinSpotMonitor.Model;
using WinSpotMonitor.Network;
using WinSpotMonitor.Network.Interfaces;
using WinSpotMonitor.Retrievers.Interfaces;

namespace WinSpotMonitor.Retrievers
{
    public class PermissionRetriever : IPermissionRetriever
    {
        #region Constants

        private const string PermissionsPath = "/perms/tags";

        #endregion

        #region Static Member Variables

        private static readonly ILog Log = LogManager.GetLogger(typeof(PermissionRetriever));

        #endregion

        private readonly IDvrClientManager clientManager;
        private readonly CancellationToken cancelToken;

        public PermissionRetriever(IDvrClientManager clientManager)
        {
            this.clientManager = clientManager;
            cancelToken = new CancellationToken();
        }

        public async Task<DvrInfo> RetrieveDvrPermissionsAsync(Dvr dvr)
        {
            var client = clientManager.GetDvrClient(dvr);
            DvrInfo info = null;
            string response = null;
            // Both branches of the try assign cs, so it is always set before the fallback below
            // reads it.
            ConnectionStatus cs;
            try
            {
                response = await WebClientUtils.GetResponseString(client.WebServiceClient, RequestType.ApiCall, PermissionsPath, cancelToken);
                cs = ConnectionStatus.Valid;
            }
            catch (Exception e)
            {
                Log.ErrorFormat("Failed to retrieve permissions from {0} - {1}", dvr.DisplayName, e.Message);
                cs = ConnectionStatus.Error;
            }
            if (response != null)
            {
                info = ParseResponse(dvr, response);
            }
            // ParseResponse never returns null, so the fallback applies only when there was no
            // response. A null response without an exception yields Status Valid with no Dvr.
            return info ?? new DvrInfo(){Status = cs};
        }

        private static DvrInfo ParseResponse(Dvr dvr, string response)
        {
            // A response that is valid JSON but has no content still counts as Valid.
            var connectionStatus = ConnectionStatus.Valid;
            try
            {
                var result = JsonConvert.DeserializeObject<CloudContent<List<string>>>(response);
                if (result != null && result.Content != null)
                {
                    // Replaces the recorder's permissions only when something parsed, so earlier
                    // permissions stay after a bad response or one without content.
                    dvr.Permissions = new ReadOnlyCollection<string>(result.Content);
                }
            }
            catch
                (
                    JsonException e)
            {
                // On a parse failure the returned info still carries the Dvr, but with Error
                // status.
                connectionStatus = ConnectionStatus.Error;
                Log.WarnFormat(
                    "Invalid response received from {0} for permissions request.\nResponse: {1} - {2}",
                    dvr.ServerName, response, e.Message);
            }
            return new DvrInfo(){Status = connectionStatus, Dvr = dvr};
        }
    }
}
