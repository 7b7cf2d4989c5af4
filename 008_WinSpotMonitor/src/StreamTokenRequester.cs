using log4net;
using Newtonsoft.Json;
using LandaTia.Video.Interfaces;
using LandaTia.WebClient;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace WinSpotMonitor
{
    /// <summary>
    /// The <see cref="StreamTokenRequester"/> class is used as a delegate to retrieve stream tokens
    /// when output streaming is enabled.
    /// </summary>
    internal class StreamTokenRequester : IStreamTokenRequester
    {
        #region Fields
        private static readonly ILog Log = LogManager.GetLogger(typeof(StreamTokenRequester));

        private const string CameraPathFormat = "/cameras/{0}/gettoken";
        private readonly IWebServiceClient client;
        private readonly string cameraId;
        private readonly TaskScheduler taskScheduler;
        private readonly CancellationToken cancelToken;
        #endregion

        /// <summary>
        /// The task scheduler decides where token callbacks run, keeping SDK calls off other
        /// threads.
        /// </summary>
        public StreamTokenRequester(IWebServiceClient client, string cameraId, TaskScheduler taskScheduler)
        {
            this.client = client;
            this.cameraId = cameraId;
            this.taskScheduler = taskScheduler;

            // A default token that can never be cancelled, so requests run until they complete or
            // fail.
            cancelToken = new CancellationToken();
        }

        /// <summary>
        /// Request a new stream token
        /// </summary>
        /// <remarks>
        /// The returned callback is queued on the taskScheduler for the <see cref="StreamTokenRequester"/>.
        /// This helps ensure that there are not calls into the SDK on multiple threads simultaneously.
        /// </remarks>
        /// <param name="callback"></param>
        public void RequestStreamToken(StreamTokenCallback callback)
        {
            Log.DebugFormat("Requesting stream token for {0}", cameraId);

            // The continuation runs whether the request faulted or not; HandleResponse sees
            // failures through Result throwing.
            WebClientUtils.GetResponseString(client, RequestType.ApiCall, string.Format(CameraPathFormat, cameraId), cancelToken)
                .ContinueWith(task => HandleResponse(task, callback), taskScheduler);
        }

        /// <summary>
        /// Handle the JSON response
        /// </summary>
        /// <param name="response"></param>
        /// <param name="callback"></param>
        private static void HandleResponse(Task<string> response, StreamTokenCallback callback)
        {
            try
            {
                CloudContent<StreamToken> cloudContent = JsonConvert.DeserializeObject<CloudContent<StreamToken>>(response.Result);

                // A response without content or with an empty token reports a failure.
                if (cloudContent.Content != null && !string.IsNullOrEmpty(cloudContent.Content.Token))
                {
                    // ExpirySeconds is the token lifetime in seconds, e.g. 300 becomes a
                    // five-minute TimeSpan.
                    callback(true, cloudContent.Content.Token, TimeSpan.FromSeconds(cloudContent.Content.ExpirySeconds));
                }
                else
                {
                    callback(false, null, TimeSpan.Zero);
                }
            }
            catch (Exception e)
            {
                Log.WarnFormat("Failed to retrieve token: {0}", e.Message);
                // Reading Result on a faulted task throws an AggregateException, so request
                // failures also end up here and report false.
                callback(false, null, TimeSpan.Zero);
            }
        }
    }
}
