/*
 * Fetches the camera list from one recorder's web service and turns the JSON reply into camera
 * data objects. RetrieveCamerasForDvrAsync gets the recorder's client from the client manager,
 * requests the cameras path and passes the response string to ParseCamerasResponse, which
 * deserializes a CloudContent wrapper of CameraData. A failure at either stage is logged as a
 * warning, and the caller receives null instead of an exception, so callers must check the result
 * for null.
 */
using System;
using System.Collections.Generic;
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
    public class CameraRetriever : ICameraRetriever
    {
        private readonly IDvrClientManager clientManager;
        private readonly CancellationToken cancelToken;
        private const string CamerasPath = "/cameras";

        public CameraRetriever(IDvrClientManager clientManager)
        {
            this.clientManager = clientManager;
            // A default CancellationToken cannot be cancelled, so requests made with it are never
            // cancelled from this class.
            this.cancelToken = new CancellationToken();
        }

        public async Task<List<ICameraData>> RetrieveCamerasForDvrAsync(Dvr dvr)
        {
            var client = clientManager.GetDvrClient(dvr);
            List<ICameraData> cameras = null;
            try
            {
                // Any exception from the request or from parsing is caught below, including
                // non-JSON exceptions that ParseCamerasResponse lets through.
                cameras = ParseCamerasResponse(await WebClientUtils.GetResponseString(client.WebServiceClient, RequestType.ApiCall, CamerasPath, cancelToken), dvr);
            }
            catch (Exception e)
            {
                Log.Warn(String.Format("Failed to retrieve sensors from {0}", dvr.DisplayName), e);
            }
            return cameras;
        }

        #region  Static Member Variables

        private static readonly ILog Log = LogManager.GetLogger(typeof(CameraRetriever));

        #endregion
        
        private static List<ICameraData> ParseCamerasResponse(String response, Dvr dvr)
        {
            List<ICameraData> cameras = null;
            try
            {
                // A JSON null literal gives a null result and leaves cameras null. A wrapper whose
                // Content is null makes the List constructor throw ArgumentNullException, which
                // escapes this catch and is logged by the caller.
                var result = JsonConvert.DeserializeObject<CloudContent<List<CameraData>>>(response);
                if (result != null)
                {

                    // cast our call from List<CameraData> to List<ICameraData>
                    cameras = new List<ICameraData>(result.Content);

                }
            }
            catch (JsonException e)
            {
                Log.Warn(String.Format("Invalid response received from {0} for camera request.\nResponse: {1}", dvr.ServerName, response), e);
            }
            return cameras;
        }
    }
}
