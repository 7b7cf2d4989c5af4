/*
 * Supplies stream tokens for one camera on one recorder. A cached token that has not expired is
 * reused; otherwise a new token is fetched over HTTP. RequestStreamToken chooses the path.
 * RetrieveNewToken makes up to five tries, and on each it awaits HandleResponse, which runs as a
 * continuation on the given scheduler. HandleResponse caches a good token and calls back. On both
 * the cached path and the fetched path the callback runs through taskScheduler, not inline on the
 * caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using LandaTia.Core;
using LandaTia.Video.Interfaces;
using LandaTia.WebClient;
using WinSpotMonitor.Model;
using WinSpotMonitor.Network;
using WinSpotMonitor.Network.Interfaces;

namespace WinSpotMonitor.Retrievers
{
    /// <summary>
    /// Gets stream tokens per camera and keeps them in a cache shared by all instances and keyed
    /// by recorder and camera id. The dictionary has no lock.
    /// </summary>
    public class StreamTokenRetriever : IStreamTokenRequester
    {
        #region Constants

        private const string CameraPathFormat = "/cameras/{0}/gettoken";
        /// <summary>
        /// Total number of tries, counting the first one.
        /// </summary>
        private const int ReattemptTimes = 5;

        #endregion

        #region Static Members

        private static readonly ILog Log = LogManager.GetLogger(typeof(StreamTokenRetriever));

        private static readonly Dictionary<string, StreamTokenInfo> StreamTokens = new Dictionary<string, StreamTokenInfo>();

        #endregion

        #region Constructors

        private readonly IWebServiceClient client;
        private readonly String cameraId;
        private readonly String tokenKey;
        private readonly TaskScheduler taskScheduler;
        /// <summary>
        /// Pause after each failed try, including the last.
        /// </summary>
        private readonly TimeSpan reattemptWaitInterval = TimeSpan.FromMilliseconds(20);
        private readonly CancellationToken cancelToken;
        private readonly ITimeProvider timeProvider;

        public StreamTokenRetriever(IDvrClientManager clientManager, Dvr dvr, String cameraId, TaskScheduler taskScheduler, ITimeProvider timeProvider)
        {
            // The web service client is fetched once, when the object is built, and reused for
            // every request.
            client = clientManager.GetWebServiceClient(dvr);
            this.cameraId = cameraId;
            // Two recorders may have cameras with the same id.
            tokenKey = dvr.UniqueId() + "/" + cameraId;
            this.taskScheduler = taskScheduler;
            this.timeProvider = timeProvider;
            cancelToken = new CancellationToken();
        }

        #endregion

        #region IStreamTokenRequester Members

        public void RequestStreamToken(StreamTokenCallback callback)
        {
            StreamTokenInfo cachedTokenInfo;

            if (StreamTokens.ContainsKey(tokenKey))
            {
                //check if token expired
                cachedTokenInfo = StreamTokens[tokenKey];
                if (cachedTokenInfo.Expired())
                {
                    // The expired entry is removed before the fetch starts, so if the fetch fails
                    // the cache holds no entry for this key.
                    StreamTokens.Remove(tokenKey);
                    RetrieveNewToken(callback);
                }
                else
                    new Task(() => SendCachedToken(callback, cachedTokenInfo)).Start(taskScheduler);

            }
            else
                RetrieveNewToken(callback);
        }

        private static void SendCachedToken(StreamTokenCallback callback, StreamTokenInfo cachedTokenInfo)
        {
            //send cached token now
            callback(true, cachedTokenInfo.StreamToken.Token, TimeSpan.FromSeconds(cachedTokenInfo.StreamToken.ExpirySeconds));
        }

        /// <summary>
        /// Because this method is async void, RequestStreamToken returns at the first await and
        /// cannot observe the outcome. The result reaches the caller only through the callback.
        /// </summary>
        private async void RetrieveNewToken(StreamTokenCallback callback)
        {
            var tryNum = 1;
            while (tryNum <= ReattemptTimes)
            {
                var jsonTask = WebClientUtils.GetResponseString(client, RequestType.ApiCall, String.Format(CameraPathFormat, cameraId), cancelToken);

                var success = false;
                bool finalTry = tryNum == ReattemptTimes;
                // ContinueWith also runs on a faulted request. The out parameter writes into the
                // captured success local, which is read after the await.
                await jsonTask.ContinueWith(task => HandleResponse(task, callback, tokenKey, out success, finalTry), taskScheduler);
                if (success)
                    break;
                await Task.Delay(reattemptWaitInterval, cancelToken);
                tryNum++;
            }
        }

        /// <summary>
        /// A failed callback is sent only on the last try, when it throws or its response has no
        /// token.
        /// </summary>
        private void HandleResponse(Task<string> response, StreamTokenCallback callback, String tokenKey, out bool success, bool finalTry)
        {
            success = false;
            try
            {
                // Reading Result rethrows a failed request inside this try, so network errors
                // count as failed tries. A JSON null result makes result.Content throw, which also
                // counts as a failed try.
                var result = JsonConvert.DeserializeObject<CloudContent<StreamToken>>(response.Result);

                if (result.Content != null && !String.IsNullOrEmpty(result.Content.Token))
                {
                    var streamToken = result.Content;
                    //add to cache of tokens
                    if (StreamTokens.ContainsKey(tokenKey))
                        StreamTokens.Remove(tokenKey);

                    StreamTokens.Add(tokenKey, new StreamTokenInfo(streamToken, timeProvider));

                    success = true;
                    // success is set before the callback. If the callback throws, the catch resets
                    // success to false, and the loop makes another request.
                    callback(true, streamToken.Token,TimeSpan.FromSeconds(result.Content.ExpirySeconds));
                }
                else if (finalTry)
                {
                    // On a try before the last, a response with no token sends no callback and
                    // just leads to another try.
                    callback(false, null, TimeSpan.Zero);
                }
            }
            catch (Exception ex)
            {
                Log.Warn("Failed to retrieve token ", ex);
                success = false;
                if (finalTry)
                {
                    callback(false, null, TimeSpan.Zero);
                }
            }
        }

        #endregion
    }
}
