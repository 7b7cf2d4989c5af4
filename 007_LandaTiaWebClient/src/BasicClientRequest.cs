/*
 * Wraps one HttpWebRequest and sends it with a 65-second limit, caller cancellation and
 * hand-driven 302 redirects. Callers set properties and headers, write any body through
 * GetRequestStreamAsync, then call GetResponseAsync or GetLoginResponseAsync. Both loop over a
 * private send method that returns either the final response or a redirect location, and they
 * build a fresh request for each hop. Headers added through AddHeader are also kept in a side
 * collection, so PrepareRedirectedRequest can replay them on each hop. Failures become
 * RequestException, or MfaLoginException when a 401 carries an MFA challenge, and ResponseReceived
 * fires once with the final response.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using LandaTia.Core.Network;

namespace LandaTia.WebClient
{
  public class BasicClientRequest : IWebServiceRequest, IAuthSessionHttpTarget
  {
    /// <summary>
    /// Applied separately to opening the request stream and to each redirect hop, so a chain of
    /// hops can take longer than this in total.
    /// </summary>
    public const int RequestTimeoutMSecs = 65000;

    private const string WwwAuthenticateHeader = "WWW-Authenticate";
    private const string AuthorizationHeader = "Authorization";
    private const string LocationHeader = "Location";
    private const string MfaTokenHeader = "X-MFA-Token";
    private const string MfaConfigRequired = "X-MFA-CONFIG";
    private const string MfaCodeRequired = "X-MFA";
    /// <summary>
    /// The redirect count is raised before it is checked, so 32 redirects are followed and the 33rd
    /// throws.
    /// </summary>
    private const int MaxRedirects = 32;

    private static readonly ILog Log = LogManager.GetLogger(typeof(BasicClientRequest));
    /// <summary>
    /// Separate logger for full request and response dumps, so message tracing can be switched on
    /// apart from the class log.
    /// </summary>
    private static readonly ILog MsgLog = LogManager.GetLogger("LandaTia.WebClient.HttpMsg");

    private readonly HttpWebRequest webRequest;
    /// <summary>
    /// Copy of every header added through the public AddHeader. Redirected hops receive their
    /// headers from this copy, since each hop is a new request.
    /// </summary>
    private readonly WebHeaderCollection headers = new WebHeaderCollection();
    /// <summary>
    /// Keeps a request from being dumped twice, for example once when its body stream is opened and
    /// again when its response is fetched. It is reset for each redirected hop.
    /// </summary>
    private bool loggedRequest;

    public event NotifyResponseReceived ResponseReceived;


    public BasicClientRequest(string method, Uri uri)
    {
      webRequest = CreateHttpRequest(method, uri);
    }

    public BasicClientRequest(string method, Uri baseUrl, string relativeUrl)
      : this(method, new Uri(baseUrl, relativeUrl))
    {
    }


    public ICredentials Credentials
    {
      get { return webRequest.Credentials; }
      set { webRequest.Credentials = value; }
    }

    public CookieContainer CookieContainer
    {
      get { return webRequest.CookieContainer; }
      set { webRequest.CookieContainer = value; }
    }

    public string ContentType
    {
      get { return webRequest.ContentType; }
      set { webRequest.ContentType = value; }
    }

    /// <summary>
    /// Any body must be written through this stream before a response method is called. A faulted
    /// stream task surfaces through task.Result as AggregateException, which becomes a
    /// RequestException when it wraps a WebException. A timeout throws RequestException with
    /// Timeout status. If cancelToken fires, the request is aborted and either branch throws
    /// OperationCanceledException through ThrowIfCancellationRequested.
    /// </summary>
    public async Task<Stream> GetRequestStreamAsync(CancellationToken cancelToken)
    {
      LogRequest(webRequest);

      // "Register" our cancelToken so can we interrupt the request.
      using (cancelToken.Register(() => webRequest.Abort()))
      {
        try
        {
          Task<Stream> task = webRequest.GetRequestStreamAsync();
          if (await Task.WhenAny(task, Task.Delay(RequestTimeoutMSecs, cancelToken)) == task)
          {
            cancelToken.ThrowIfCancellationRequested();
            return task.Result;
          }
          else
          {
            cancelToken.ThrowIfCancellationRequested();
            Log.WarnFormat("GetRequestStreamAsync({0} {1}) timeout after: {2} ms",
              webRequest.Method, webRequest.RequestUri, RequestTimeoutMSecs);
            throw new RequestException(WebExceptionStatus.Timeout);
          }
        }
        catch (WebException webException)
        {
          Log.Info(string.Format("GetRequestStreamAsync({0} {1}) failed.",
            webRequest.Method, webRequest.RequestUri), webException);
          throw new RequestException(webException);
        }
        catch (AggregateException aggException)
        {
          Log.Info(string.Format("GetRequestStreamAsync({0} {1}) failed.",
            webRequest.Method, webRequest.RequestUri), aggException);
          WebException webException = aggException.InnerException as WebException;
          if (webException != null)
            throw new RequestException(webException);
          throw;
        }
      }
    }

    public async Task<IWebServiceResponse> GetResponseAsync(CancellationToken cancelToken)
    {
      bool redirected;
      HttpWebRequest currentRequest = webRequest;
      int redirectCount = 0;
      IWebServiceResponse response = null;
      do
      {
        redirected = false;
        RedirectableResult rr = await SendRedirectableRequest(currentRequest, cancelToken);
        if (rr.redirectLocation != null)
        {
          // Occasionally we will see circular redirects.
          if (++redirectCount > MaxRedirects)
            throw new Exception("Too many redirects");
          redirected = true;
          currentRequest = CreateHttpRequest(webRequest.Method, new Uri(currentRequest.RequestUri, rr.redirectLocation));
          PrepareRedirectedRequest(currentRequest);
          loggedRequest = false;
        }
        else
        {
          response = new BasicClientResponse(rr.response);
        }
      } while (redirected);
      // Raised only once, for the final response after all redirects; CloudServiceClient uses it
      // to pick up the session ID.
      if (ResponseReceived != null)
        ResponseReceived(this, response);
      return response;
    }

    /// <summary>
    /// Same redirect loop as GetResponseAsync, but it sends through SendLoginRedirectableRequest,
    /// so a failed login carries the error body into its exception.
    /// </summary>
    public async Task<IWebServiceResponse> GetLoginResponseAsync(CancellationToken cancelToken)
    {
      bool redirected;
      HttpWebRequest currentRequest = webRequest;
      int redirectCount = 0;
      IWebServiceResponse response = null;
      do
      {
        redirected = false;
        RedirectableResult rr = await SendLoginRedirectableRequest(currentRequest, cancelToken);
        if (rr.redirectLocation != null)
        {
          // Occasionally we will see circular redirects.
          if (++redirectCount > MaxRedirects)
            throw new Exception("Too many redirects");
          redirected = true;
          currentRequest = CreateHttpRequest(webRequest.Method, new Uri(currentRequest.RequestUri, rr.redirectLocation));
          PrepareRedirectedRequest(currentRequest);
          loggedRequest = false;
        }
        else
        {
          response = new BasicClientResponse(rr.response);
        }
      } while (redirected);
      if (ResponseReceived != null)
        ResponseReceived(this, response);
      return response;
    }


    /// <summary>
    /// Holds exactly one of two things: a final response, or the Location of a 302 that the caller
    /// must follow.
    /// </summary>
    private struct RedirectableResult
    {
      public readonly HttpWebResponse response;
      public readonly string redirectLocation;

      public RedirectableResult(HttpWebResponse response)
      {
        this.response = response;
        this.redirectLocation = null;
      }

      public RedirectableResult(string location)
      {
        this.response = null;
        this.redirectLocation = location;
      }
    }

    /// <summary>
    /// Sends one hop with the timeout and cancellation and classifies the outcome. Unlike
    /// SendRedirectableRequest, when a failed response with a positive ContentLength arrives
    /// wrapped in AggregateException, its body is read as ASCII and passed to MakeRequestException.
    /// An unknown length (-1) or a zero length gives an empty body.
    /// </summary>
    private async Task<RedirectableResult> SendLoginRedirectableRequest(HttpWebRequest request, CancellationToken cancelToken)
    {
      using (cancelToken.Register(() => request.Abort()))
      {
        LogRequest(request);
        try
        {
          Task<WebResponse> task = request.GetResponseAsync();
          if (await Task.WhenAny(task, Task.Delay(RequestTimeoutMSecs, cancelToken)) == task)
          {
            cancelToken.ThrowIfCancellationRequested();
            HttpWebResponse resp = task.Result as HttpWebResponse;
            if (resp == null)
              throw new Exception("Response was not an HTTP response");
            LogResponse(resp);
            // Only 302 Found is followed. Other 3xx codes, and a 302 without a Location header,
            // are returned to the caller as the final response.
            if (resp.StatusCode == HttpStatusCode.Found)
            {
              // Redirect. Update the request with the new location and
              // resend the request.
              string location = resp.GetResponseHeader(LocationHeader);
              if (location != null)
              {
                // Closed here because the hop's response is discarded once its Location has been
                // read.
                resp.Close();
                return new RedirectableResult(location);
              }
            }
            return new RedirectableResult(resp);
          }
          else
          {
            cancelToken.ThrowIfCancellationRequested();
            Log.WarnFormat("GetResponseAsync({0} {1}) timeout after: {2} ms",
              request.Method, request.RequestUri, RequestTimeoutMSecs);
            // Abort stops the pending request, which nothing awaits once the timeout has won.
            request.Abort();
            throw new RequestException(WebExceptionStatus.Timeout);
          }
        }
        catch (WebException webException)
        {
          // 401 responses are left out of the error log; MakeRequestException may still turn them
          // into MFA or forbidden exceptions.
          if (webException.Response != null &&
            ((HttpWebResponse)webException.Response).StatusCode !=
            HttpStatusCode.Unauthorized)
            Log.ErrorFormat("Request failed: '{0} {1}': {2}", request.Method,
              request.RequestUri, webException.Message);
          throw MakeRequestException(webException);
        }
        catch (AggregateException aggException)
        {
          // task.Result wraps the hop's failure in AggregateException, so HTTP error statuses
          // usually arrive through this handler.
          WebException webException = aggException.InnerException as WebException;
          if (webException != null)
          {
            string bodyOfResponse = "";
            if (webException.Response != null && webException.Response.ContentLength > 0)
            {
              bodyOfResponse = new StreamReader(webException.Response.GetResponseStream(), Encoding.ASCII).ReadToEnd();
            }
            Log.InfoFormat("Request failed: '{0} {1}': {2}", request.Method,
            request.RequestUri, webException.Message);
            throw MakeRequestException(webException, bodyOfResponse);
          }
          Log.Info(string.Format("GetResponseAsync({0} {1}) failed.",
            request.Method, request.RequestUri), aggException);
          throw;
        }
        catch (Exception ex)
        {
          Log.Info(string.Format("GetResponseAsync({0} {1}) failed.",
            request.Method, request.RequestUri), ex);
          throw;
        }
      }
    }

    /// <summary>
    /// Same hop logic as SendLoginRedirectableRequest, without reading the error body. The timeout
    /// RequestException and OperationCanceledException thrown inside the try reach the final catch,
    /// which only logs and rethrows them.
    /// </summary>
    private async Task<RedirectableResult> SendRedirectableRequest(HttpWebRequest request, CancellationToken cancelToken)
    {
      // "Register" our cancelToken so can we interrupt the request.
      using (cancelToken.Register(() => request.Abort()))
      {
        LogRequest(request);
        try
        {
          Task<WebResponse> task = request.GetResponseAsync();
          if (await Task.WhenAny(task, Task.Delay(RequestTimeoutMSecs, cancelToken)) == task)
          {
            cancelToken.ThrowIfCancellationRequested();
            HttpWebResponse resp = task.Result as HttpWebResponse;
            if (resp == null)
              throw new Exception("Response was not an HTTP response");
            LogResponse(resp);
            if (resp.StatusCode == HttpStatusCode.Found)
            {
              // Redirect. Update the request with the new location and
              // resend the request.
              string location = resp.GetResponseHeader(LocationHeader);
              if (location != null)
              {
                resp.Close();
                return new RedirectableResult(location);
              }
            }
            return new RedirectableResult(resp);
          }
          else
          {
            cancelToken.ThrowIfCancellationRequested();
            Log.WarnFormat("GetResponseAsync({0} {1}) timeout after: {2} ms",
              request.Method, request.RequestUri, RequestTimeoutMSecs);
            request.Abort();
            throw new RequestException(WebExceptionStatus.Timeout);
          }
        }
        catch (WebException webException)
        {
          if (webException.Response != null &&
            ((HttpWebResponse)webException.Response).StatusCode !=
            HttpStatusCode.Unauthorized)
            Log.ErrorFormat("Request failed: '{0} {1}': {2}", request.Method,
              request.RequestUri, webException.Message);
          throw MakeRequestException(webException);
        }
        catch (AggregateException aggException)
        {
          WebException webException = aggException.InnerException as WebException;
          if (webException != null)
          {
            Log.InfoFormat("Request failed: '{0} {1}': {2}", request.Method,
              request.RequestUri, webException.Message);
            throw MakeRequestException(webException);
          }
          Log.Info(string.Format("GetResponseAsync({0} {1}) failed.",
            request.Method, request.RequestUri), aggException);
          throw;
        }
        catch (Exception ex)
        {
          Log.Info(string.Format("GetResponseAsync({0} {1}) failed.",
            request.Method, request.RequestUri), ex);
          throw;
        }
      }
    }

    /// <summary>
    /// Sets the header on the first request and records it for redirected hops. For a repeated
    /// name, WebHeaderCollection keeps both values rather than replacing the first.
    /// </summary>
    public void AddHeader(string headerName, string headerValue)
    {
      if (headerValue == null)
        throw new ArgumentException("headerName is null");
      AddHeader(webRequest, headerName, headerValue);
      headers.Add(headerName, headerValue);
    }

    /// <summary>
    /// Goes through the same path as other headers, so auth headers are replayed on redirects,
    /// subject to the host check.
    /// </summary>
    public void AddAuthSessionHeader(string name, string value)
    {
      AddHeader(name, value);
    }

    private static void AddHeader(HttpWebRequest request, string headerName, string headerValue)
    {
      // The restricted Accept header has to be set through its property.
      if (String.Equals(headerName, "accept", StringComparison.OrdinalIgnoreCase))
        request.Accept = headerValue;
      else
        request.Headers.Add(headerName, headerValue);
    }

    /// <summary>
    /// Shares the first request's cookie container, so cookies set by any hop's response are sent
    /// on later hops. Header names are matched exactly, so Authorization and X-MFA-Token are kept
    /// only while the host equals the first request's host; a hop from api.h to cdn.h loses them.
    /// </summary>
    private void PrepareRedirectedRequest(HttpWebRequest request)
    {
      request.CookieContainer = webRequest.CookieContainer;
      foreach (string header in headers.AllKeys)
      {
        // Authorization and MFA token headers are not passed on to a different host.
        if ((header == AuthorizationHeader || header == MfaTokenHeader) && request.RequestUri.Host != webRequest.RequestUri.Host)
          continue;
        foreach (string value in headers.GetValues(header))
          AddHeader(request, header, value);
      }
    }

    private void LogRequest(HttpWebRequest request)
    {
      if (!loggedRequest && MsgLog.IsDebugEnabled)
      {
        string msg = String.Format("To: {0}:\n", request.RequestUri.Authority);
        msg += String.Format("{0} {1}\n", request.Method, request.RequestUri);
        msg += request.Headers;
        MsgLog.Debug(msg);
      }
      loggedRequest = true;
    }

    private void LogResponse(HttpWebResponse response)
    {
      if (MsgLog.IsDebugEnabled)
      {
        string msg = String.Format("From: {0} ({1}):\n", response.ResponseUri.Authority, response.ResponseUri);
        msg += String.Format("{0} {1}\n", (int) response.StatusCode, response.StatusDescription);
        msg += response.Headers;
        MsgLog.Debug(msg);
      }
    }

    /// <summary>
    /// Builds every hop. Expect100Continue is set on the ServicePoint, so it applies to all
    /// requests to that host, and bodies are sent without waiting for a 100 Continue reply.
    /// PreAuthenticate sends credentials with later requests once authentication has succeeded.
    /// Each request starts with its own empty cookie container.
    /// </summary>
    private static HttpWebRequest CreateHttpRequest(string method, Uri uri)
    {
      HttpWebRequest request = WebRequest.CreateHttp(uri);
      request.Method = method;
      request.ServicePoint.Expect100Continue = false;
      request.CookieContainer = new CookieContainer();
      request.PreAuthenticate = true;
      request.Pipelined = false;
      request.AllowAutoRedirect = false; // We do this manually
      return request;
    }

    /// <summary>
    /// Maps a failure to the exception callers handle, and only a 401 is treated specially. A
    /// WWW-Authenticate of exactly X-MFA-CONFIG or X-MFA gives an MfaLoginException. A 401 with no
    /// challenge and ContentLength 0 becomes Forbidden. A 401 with any other challenge, or with an
    /// unknown length, falls through to a plain RequestException carrying the body text.
    /// </summary>
    private static Exception MakeRequestException(WebException webException, string response = "")
    {
      if (webException != null && webException.Response != null)
      {
        HttpStatusCode? status = InternalUtils.GetExceptionStatus(webException);
        if (status == HttpStatusCode.Unauthorized)
        {
          string challenge = webException.Response.Headers.Get(WwwAuthenticateHeader);
          if (challenge == MfaConfigRequired)
          {
            return new MfaLoginException(webException, MfaLoginExceptionStatus.MfaConfigRequired);
          }
          if (challenge == MfaCodeRequired)
          {
            return new MfaLoginException(webException, MfaLoginExceptionStatus.MfaCodeRequired);
          }
          if (challenge == null && webException.Response.ContentLength == 0)
          {
            // An empty 401 without any challenge leaves no way to
            // authenticate, so it is reported as forbidden.
            return new RequestException(HttpStatusCode.Forbidden, response);
          }
        }
      }
      return new RequestException(webException, response);
    }
  }
}
