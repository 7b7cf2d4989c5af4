/*
 * Keeps the headers sent on every cloud request in a thread-safe dictionary. It holds fixed
 * client, version and user-agent entries, plus a session ID and an MFA token that change during
 * use. PrepareRequest copies the current entries onto a request, UpdateSessionIdFromResponse picks
 * up a new session ID, and the clear methods drop the changing entries.
 */
using System;
using System.Collections.Concurrent;
using System.Net;

namespace LandaTia.WebClient
{
  public class SessionHeaders
  {
    private const string SessionIdField = "X-Session-ID";
    private const string ClientField = "X-Client";
    private const string SoftwareVersionField = "X-SoftVer";

    private readonly ConcurrentDictionary<string, string> headers = new ConcurrentDictionary<string, string>();
    private const string MfaTokenField = "X-MFA-Token";

    public SessionHeaders(string clientName, string clientVersion)
    {
      string clientNameAndVersion = String.Format("{0} {1}", clientName, clientVersion);
      headers.AddOrUpdate(SessionHeaders.ClientField, clientName, (key, value) => clientName);
      headers.AddOrUpdate(SessionHeaders.SoftwareVersionField, clientVersion, (key, value) => clientVersion);
      // The user-agent entry is keyed by the enum member's name and joins name and version with a
      // space, so App and 2.1 give App 2.1.
      headers.AddOrUpdate(HttpRequestHeader.UserAgent.ToString(), clientNameAndVersion, (key, value) => clientNameAndVersion);
    }

    /// <summary>
    /// Empty string when no session ID has been received, or after it has been cleared.
    /// </summary>
    public string SessionId
    {
      get
      {
        string sessionId;
        return headers.TryGetValue(SessionHeaders.SessionIdField, out sessionId) ? sessionId : "";
      }
    }

    public string MfaTokenHeader
    {
      get
      {
        string mfaToken;
        return headers.TryGetValue(SessionHeaders.MfaTokenField, out mfaToken) ? mfaToken : "";
      }
    }

    /// <summary>
    /// Returns the header name itself, not the token value.
    /// </summary>
    public string MfaTokenString
    {
      get
      {
        return SessionHeaders.MfaTokenField;
      }
    }

    public void SetSessionMfaToken(string mfaToken)
    {
      headers.AddOrUpdate(SessionHeaders.MfaTokenField, mfaToken, (key, value) => mfaToken);
     }

    public void UpdateSessionIdFromResponse(IWebServiceResponse response)
    {
      // A missing or empty X-Session-ID leaves the stored value unchanged.
      string sessionId = response.Headers[SessionHeaders.SessionIdField];

      if (!string.IsNullOrEmpty(sessionId))
      {
        headers.AddOrUpdate(SessionHeaders.SessionIdField, sessionId, (key, value) => sessionId);
      }
    }

    public void PrepareRequest(IWebServiceRequest request)
    {
      // Enumerating a ConcurrentDictionary while other threads update it does not throw, but a
      // request may get entries from before or after a concurrent change.
      foreach (var header in headers)
      {
        request.AddHeader(header.Key, header.Value);
      }
    }

    public void ClearMfaHeader()
    {
      if (headers.ContainsKey(SessionHeaders.MfaTokenField))
      {
        string discard;
        headers.TryRemove(SessionHeaders.MfaTokenField, out discard);
      }
    }

    public void ClearSessionId()
    {
      string discard;
      if (headers.ContainsKey(SessionHeaders.SessionIdField))
      {
         // Another thread clearing it at the same time is no failure.
         if (!headers.TryRemove(SessionHeaders.SessionIdField, out discard) && headers.ContainsKey(SessionHeaders.SessionIdField))
         {
          throw new Exception("Unable to remove SessionId: " + discard + " from header");
        }
      }
    }
  }
}
