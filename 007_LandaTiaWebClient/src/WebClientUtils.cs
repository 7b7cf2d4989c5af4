/*
 * Request helpers on top of IWebServiceClient: each creates a request, sets content type and
 * headers, writes any string body through GetRequestStreamAsync and closes it, then awaits
 * GetResponseAsync and reads the reply as text, logging content at debug level. Headers and
 * content type must go in before the body, and the body stream must be closed before the response
 * is asked for. PostToObservable instead parses the reply as JSON and pushes each object to an
 * observer, reporting truncation at the end.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using LandaTia.Core;

namespace LandaTia.WebClient
{
    public static class WebClientUtils
    {
        /// <summary>
        /// GET with no body; the tenant overload passes the tenant to the client, which the direct
        /// and cloud clients ignore.
        /// </summary>
        public static Task<string> GetResponseString(IWebServiceClient client, RequestType type, string relativeUrl, CancellationToken cancelToken)
        {
            return GetResponseString(client.CreateRequest("GET", type, relativeUrl), cancelToken);
        }

        public static Task<string> GetResponseString(IWebServiceClient client, RequestType type, string relativeUrl,
            CancellationToken cancelToken, string tenant)
        {
            return GetResponseString(client.CreateRequest("GET", type, relativeUrl, tenant), cancelToken);
        }

        /// <summary>
        /// Reads the whole reply as one string and logs it; GetStreamContent closes the response
        /// stream.
        /// </summary>
        public static async Task<string> GetResponseString(IWebServiceRequest request, CancellationToken cancelToken)
        {
            var response = await request.GetResponseAsync(cancelToken);
            var result = await GetStreamContent(response.GetResponseStream());
            Log.DebugFormat("<<< {0}", result);
            return result;
        }

        /// <summary>
        /// Returns the open response stream; the caller has to dispose it.
        /// </summary>
        public static async Task<Stream> GetResponseStream(IWebServiceClient client, RequestType type, string relativeUrl, CancellationToken cancelToken)
        {
            return (await client.CreateRequest("GET", type, relativeUrl).GetResponseAsync(cancelToken)).GetResponseStream();
        }

        /// <summary>
        /// Passes string.Empty as Accept, so an Accept header with an empty value is still added.
        /// </summary>
        public static async Task<string> PostString(IWebServiceClient client, RequestType type, string relativeUrl, string content, string contentType, CancellationToken cancelToken)
        {
            return await PostString(client, type, relativeUrl, content, contentType, string.Empty, cancelToken);
        }

        public static async Task<string> PostString(IWebServiceClient client, RequestType type, string relativeUrl, string content, string contentType, string accept, CancellationToken cancelToken)
        {
            var request = client.CreateRequest("POST", type, relativeUrl);
            request.ContentType = contentType;
            request.AddHeader("Accept", accept);
            // WriteToStream already closes the stream through its StreamWriter, which flushes the
            // text first; for a cloud request this is the in-memory buffer copied out at response
            // time.
            using (var requestStream = await request.GetRequestStreamAsync(cancelToken))
            {
                await WriteToStream(requestStream, content);
            }
            Log.DebugFormat("PostString content>>> {0}", content);
            var response = await request.GetResponseAsync(cancelToken);

            var responseStream = response.GetResponseStream();

            var responseContent = await GetStreamContent(responseStream);

            Log.DebugFormat("PostString response content <<< {0}", responseContent);

            return responseContent;
        }

        /// <summary>
        /// No request stream is opened, so no body is sent; the URL is logged here and the reply
        /// inside GetResponseString.
        /// </summary>
        public static Task<string> PostEmpty(IWebServiceClient client, RequestType type, string relativeUrl, CancellationToken cancelToken)
        {
            var request = client.CreateRequest("POST", type, relativeUrl);
            Log.DebugFormat(">>> Post for url: {0}", relativeUrl);
            return GetResponseString(request, cancelToken);
        }

        /// <summary>
        /// use GetResponseString instead of this method unless you need access to to the response stream.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static async Task<string> GetStreamContent(Stream stream)
        {

            // This StreamReader constructor uses UTF-8 unless a byte-order mark says otherwise;
            // disposing the reader closes the stream passed in.
            using (var reader = new StreamReader(stream, System.Text.Encoding.UTF8))
            {
                return await reader.ReadToEndAsync();
            }
        }

        /// <summary>
        /// StreamWriter(stream) writes UTF-8 without a byte-order mark; disposing it flushes the
        /// text and closes the stream, so nothing more can be written to it.
        /// </summary>
        public static async Task WriteToStream(Stream stream, string content)
        {
            using (var writer = new StreamWriter(stream))
            {
                await writer.WriteAsync(content);
            }
        }

        /// <summary>
        /// PUT with no body; the reply is read and logged like the other helpers.
        /// </summary>
        public static async Task<string> PutEmpty(IWebServiceClient client, RequestType type, string relativeUrl, CancellationToken cancelToken)
        {
            var request = client.CreateRequest("PUT", type, relativeUrl);
            var response = await request.GetResponseAsync(cancelToken);
            var responseStream = response.GetResponseStream();

            var result = await GetStreamContent(responseStream);

            Log.DebugFormat("Put response content <<< {0} for request {1}", result, request);

            return result;
        }

        /// <summary>
        /// Note the argument order: body and content type come before the relative URL, unlike Post
        /// and PostString.
        /// </summary>
        public static async Task<string> PutWithBody(IWebServiceClient client, RequestType type, string requestBody, string contentType, string relativeUrl, CancellationToken cancelToken)
        {
            var request = client.CreateRequest("PUT", type, relativeUrl);
            request.ContentType = contentType;
            using (var requestStream = await request.GetRequestStreamAsync(cancelToken))
            {
                await WriteToStream(requestStream, requestBody);
            }
            var response = await request.GetResponseAsync(cancelToken);
            var responseStream = response.GetResponseStream();

            var result = await GetStreamContent(responseStream);

            Log.DebugFormat("Put with body response content <<< {0} for request {1}", result, request);

            return result;
        }

        /// <summary>
        /// Javascript kicks in an error if you post an empty string to the server.
        /// You must pass "{}" to prevent the error.
        /// </summary>
        /// <param name="client"></param>
        /// <param name="type"></param>
        /// <param name="relativeUrl"></param>
        /// <param name="requestBody"></param>
        /// <param name="contentType"></param>
        /// <param name="cancelToken"></param>
        /// <returns></returns>
        public static async Task<string> Post(IWebServiceClient client, RequestType type, string relativeUrl, string requestBody, string contentType, CancellationToken cancelToken)
        {
            // Unlike PostString, this adds no Accept header.
            var request = client.CreateRequest("POST", type, relativeUrl);
            request.ContentType = contentType;
            using (var requestStream = await request.GetRequestStreamAsync(cancelToken))
            {
                await WriteToStream(requestStream, requestBody);
            }
            var response = await request.GetResponseAsync(cancelToken);
            var responseStream = response.GetResponseStream();

            var result = await GetStreamContent(responseStream);

            Log.DebugFormat("Post response content. <<<<<< {0}", result);

            return result;
        }

        /// <summary>
        /// DELETE with no body; the reply text is returned and logged.
        /// </summary>
        public static async Task<string> DeleteEmpty(IWebServiceClient client, RequestType type, string relativeUrl, CancellationToken cancelToken)
        {
            var request = client.CreateRequest("DELETE", type, relativeUrl);
            var response = await request.GetResponseAsync(cancelToken);
           
            var responseStream = response.GetResponseStream();

            var result = await GetStreamContent(responseStream);

            Log.DebugFormat("Delete response content. <<< {0}", result);

            return result;
        }

        /// <summary>
        /// Sends the body like PostString, then parses the reply synchronously on this thread; the
        /// task completes after the observer has received OnCompleted, unless reading throws.
        /// </summary>
        public static async Task PostToObservable<T>(IWebServiceClient client, RequestType type, string relativeUrl, string content, string contentType, string accept, CancellationToken cancelToken, ITruncatableStreamObserver<T> observer)
        {
            var request = client.CreateRequest("POST", type, relativeUrl);
            request.ContentType = contentType;
            request.AddHeader("Accept", accept);
            using (var requestStream = await request.GetRequestStreamAsync(cancelToken))
            {
                await WriteToStream(requestStream, content);
            }
            Log.DebugFormat("PostToObservable content>>> {0}", content);
            var response = await request.GetResponseAsync(cancelToken);

            var textReader = new StreamReader(response.GetResponseStream());
            DeserializeAsObservable(textReader, observer);
        }

        /// <summary>
        /// The first object met is taken as the envelope and skipped; each later StartObject is
        /// deserialized whole as T and passed to OnNext, while the envelope's truncated boolean
        /// and, once that is true, its truncatedTime integer are tracked. Example:
        /// {"truncated":true,"truncatedTime":N,"items":[{...},{...}]} gives two OnNext calls, then
        /// OnTruncated, then OnCompleted. A truncatedTime placed before truncated is ignored
        /// because isTruncated is still false then.
        /// </summary>
        private static void DeserializeAsObservable<T>(TextReader reader, ITruncatableStreamObserver<T> observer)
        {
            var foundData = false;
            var jsonReader = new JsonTextReader(reader);
            var deserializer = JsonSerializer.Create();
            string previousPropName = null;
            var isTruncated = false;
            var truncatedTime = DateTime.MinValue;

            // An exception from Read itself is outside the try, so it leaves the loop and neither
            // OnTruncated nor OnCompleted is called.
            while (jsonReader.Read())
            {
                // An exception inside one step, from deserialization or OnNext, is logged and
                // reading goes on with the next token; OnError is never called here.
                try
                {
                    if (jsonReader.TokenType == JsonToken.StartObject)
                    {
                        if (foundData)
                        {
                            T item = deserializer.Deserialize<T>(jsonReader);
                            observer.OnNext(item);
                        }
                        foundData = true;
                    }

                    // A value is matched only to the property name read just before it, since
                    // previousPropName is cleared on every other token.
                    if (previousPropName != null && jsonReader.Value != null)
                    {
                        if (previousPropName == "truncated" && jsonReader.TokenType == JsonToken.Boolean)
                        {
                            isTruncated = Convert.ToBoolean(jsonReader.Value);
                        }
                        else if (isTruncated && previousPropName == "truncatedTime" && jsonReader.TokenType == JsonToken.Integer)
                        {
                            truncatedTime = DateTimeUtil.ApexTimestampToDateTime(Convert.ToInt64(jsonReader.Value));
                        }
                    }

       

                    if (jsonReader.TokenType == JsonToken.PropertyName && jsonReader.Value != null)
                    {
                        //don't track the property value, just the name
                        previousPropName = jsonReader.Value.ToString();
                    }
                    else
                        previousPropName = null;
                }
                catch (Exception e)
                {
                    Log.Error("Error reading and deserializing json", e);
                }
            }
            // OnTruncated comes before OnCompleted; if truncated was true but no truncatedTime
            // integer followed, DateTime.MinValue is passed.
            if(isTruncated)
                observer.OnTruncated(truncatedTime);
            observer.OnCompleted();

            // JsonTextReader closes the underlying TextReader, and with it the response stream, by
            // default.
            jsonReader.Close();
        }

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof (WebClientUtils));
    }
}
