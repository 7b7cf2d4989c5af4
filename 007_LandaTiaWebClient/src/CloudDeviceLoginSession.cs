/*
 * Logs in to one device through the web service client and caches the result, sharing one attempt
 * among all concurrent callers. Login returns the cached info, joins the running attempt, starts a
 * new one, or fails at once during a five-second cooldown after a failed attempt. DoLogin first
 * probes whether the device can be reached locally, then requests login info and records the
 * connection type, host and SSO cookies. Completion runs on the given scheduler and settles every
 * waiter, while Reset and per-caller cancellation can detach a running attempt so its completion
 * is ignored. The sync lock guards all of this state.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using LandaTia.Core;

namespace LandaTia.WebClient
{
  public class CloudDeviceLoginSession : ICloudDeviceLoginSession
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(CloudDeviceLoginSession));

    private readonly IWebServiceClient client;
    private readonly string deviceId;
    private readonly List<TaskCompletionSource<DeviceLoginInfo>> pendingLogins;
    private readonly TaskScheduler taskScheduler;
    private readonly object sync = new object();
    /// <summary>
    /// The cooldown is measured from the start of a failed attempt. An attempt that starts at t=0
    /// and fails at t=2 blocks Login until t=5.
    /// </summary>
    private readonly TimeSpan loginWaitTime = TimeSpan.FromSeconds(5);

    private CookieContainer cookieContainer;
    private CancellationTokenSource cancelSource;
    /// <summary>
    /// DateTime.MinValue means no cooldown is running. It is set back to that after a success or
    /// when the last waiter cancels.
    /// </summary>
    private DateTime lastLoginAttempt;
    private readonly ITimeProvider timeProvider;
    /// <summary>
    /// Non-null while an attempt is running; it also identifies the current attempt, so completions
    /// of detached attempts are ignored.
    /// </summary>
    private Task<DeviceLoginInfo> loginTask;

    public CloudDeviceLoginSession(IWebServiceClient client,
      string deviceId, TaskScheduler taskScheduler, ITimeProvider timeProvider)
    {
      this.client = client;
      this.deviceId = deviceId;
      this.taskScheduler = taskScheduler;
      this.timeProvider = timeProvider;
      pendingLogins = new List<TaskCompletionSource<DeviceLoginInfo>>();
      ConnectionType = ConnectionType.Relay;
      UseHttpsByDefault = true;
      cookieContainer = new CookieContainer();
    }

    public bool UseHttpsByDefault { get; set; }

    public DeviceLoginInfo LoginInfo { get; private set; }

    public ConnectionType ConnectionType { get; private set; }

    public string HostName { get; private set; }

    public bool SignOnComplete { get; set; }

    public CookieContainer CookieContainer
    {
      get { return cookieContainer; }
    }

    public bool IsLoggingIn
    {
      get
      {
        return loginTask != null;
      }
    }

    /// <summary>
    /// Every caller gets its own TaskCompletionSource, so one caller cancelling leaves the other
    /// callers' tasks alone. DoLogin runs synchronously inside the lock up to its first await.
    /// </summary>
    public Task<DeviceLoginInfo> Login(CancellationToken cancelToken)
    {
      lock (sync)
      {
        if (LoginInfo != null)
          return Task.FromResult(LoginInfo);
        TaskCompletionSource<DeviceLoginInfo> source =
            new TaskCompletionSource<DeviceLoginInfo>();
        if (loginTask == null)
        {
          DateTime now = timeProvider.UtcNow;
          if (lastLoginAttempt == DateTime.MinValue ||
            (now - lastLoginAttempt) >= loginWaitTime)
          {
            lastLoginAttempt = now;
            cancelSource = new CancellationTokenSource();
            loginTask = DoLogin();
            // The continuation runs on the injected scheduler whether the login succeeds, faults
            // or is cancelled.
            loginTask.ContinueWith(OnLoginTaskComplete, taskScheduler);
          }
          else
          {
            source.SetException(new Exception("Previous login failed, still in cooldown"));
            return source.Task;
          }
        }
        pendingLogins.Add(source);
        // The registration is disposed once this caller's task settles, so a later cancel of the
        // token has no effect.
        CancellationTokenRegistration registration = cancelToken.Register(() => OnLoginRequestCanceled(source));
        source.Task.ContinueWith(t => registration.Dispose(), TaskScheduler.Default);
        return source.Task;
      }
    }

    /// <summary>
    /// Waiters fail at once, and clearing loginTask makes OnLoginTaskComplete ignore the running
    /// attempt. lastLoginAttempt is left as it is, so Login's cooldown check still measures from
    /// the last attempt's start.
    /// </summary>
    public void Reset()
    {
      lock (sync)
      {
        LoginInfo = null;
        cookieContainer = new CookieContainer();
        SignOnComplete = false;
        if (cancelSource != null)
        {
          cancelSource.Cancel();
          cancelSource = null;
        }
        foreach (TaskCompletionSource<DeviceLoginInfo> pendingSource in pendingLogins)
        {
          pendingSource.TrySetException(new Exception("Reset login information requested."));
        }
        pendingLogins.Clear();
        loginTask = null;
      }
    }

    /// <summary>
    /// Runs on the token's callback. TrySetCanceled happens before the lock is taken and does
    /// nothing to a source that completion or Reset has already settled.
    /// </summary>
    private void OnLoginRequestCanceled(TaskCompletionSource<DeviceLoginInfo> source)
    {
      source.TrySetCanceled();
      lock (sync)
      {
        pendingLogins.Remove(source);
        if (pendingLogins.Count == 0 && loginTask != null)
        {
          // When the last waiter cancels, the login itself is cancelled and forgotten, so a later
          // Login can start a new one at once: the attempt did not fail.
          cancelSource.Cancel();
          loginTask = null;
          cancelSource = null;
          lastLoginAttempt = DateTime.MinValue;
        }
      }
    }

    /// <summary>
    /// Waiters are copied under the lock and completed after it, so their continuations do not run
    /// while the lock is held. A null result or a cancelled attempt leaves LoginInfo null;
    /// task.Exception is then null, and waiters get the "Unknown login failure" exception.
    /// </summary>
    private void OnLoginTaskComplete(Task<DeviceLoginInfo> task)
    {
      List<TaskCompletionSource<DeviceLoginInfo>> waitingLogins = new List<TaskCompletionSource<DeviceLoginInfo>>();
      lock (sync)
      {
        // A login that Reset or the last cancel has forgotten leaves the session to the next one.
        if (task != loginTask)
          return;
        waitingLogins.AddRange(pendingLogins);
        if (task.Status == TaskStatus.RanToCompletion)
          LoginInfo = task.Result;
        // Only a failed attempt starts the cooldown.
        if (LoginInfo != null)
          lastLoginAttempt = DateTime.MinValue;
        loginTask = null;
        cancelSource = null;
        pendingLogins.Clear();
      }
      foreach (TaskCompletionSource<DeviceLoginInfo> waitingSource in waitingLogins)
      {
        if (LoginInfo != null)
        {
          waitingSource.TrySetResult(LoginInfo);
        }
        else
        {
          Exception ex = task.Exception;
          waitingSource.TrySetException(ex ?? new Exception("Unknown login failure"));
        }
      }
    }

    /// <summary>
    /// Returns null when ParseLoginResponse yields nothing, which OnLoginTaskComplete treats as a
    /// failure. The connection type is Direct after a successful probe, and otherwise ManualNat or
    /// Relay from the parsed info. The extra query flag is added only after a successful probe.
    /// </summary>
    private async Task<DeviceLoginInfo> DoLogin()
    {
      // Taken now: Reset or the last cancel may clear the field while the probe runs.
      CancellationToken cancelToken = cancelSource.Token;
      bool canReachLocally = await CheckLocalReachability();
      string url = $"/device/login/{deviceId}?rhttpl=1&v=2&rhttpf=0" +
        (canReachLocally ? "&rhttpt=1" : "");
      IWebServiceRequest request = client.CreateRequest("GET", RequestType.ApiCall, url);
      IWebServiceResponse response = await request.GetResponseAsync(cancelToken);
      DeviceLoginInfo loginInfo = InternalUtils.ParseLoginResponse(response.GetResponseStream(), UseHttpsByDefault);
      if (loginInfo == null)
        return null;
      if (canReachLocally)
        ConnectionType = ConnectionType.Direct;
      else if (loginInfo.ManualNat)
        ConnectionType = ConnectionType.ManualNat;
      else
        ConnectionType = ConnectionType.Relay;
      HostName = loginInfo.BaseUrl.Host;
      if (loginInfo.SsoTokenInfo != null && loginInfo.SsoTokenInfo.Cookies != null)
      {
        // SSO cookies are stored under the device's base URL, and Reset discards them by replacing
        // the container.
        cookieContainer.Add(loginInfo.BaseUrl, loginInfo.SsoTokenInfo.Cookies);
      }
      return loginInfo;
    }

    /// <summary>
    /// Reachability depends only on the response content type starting with image/. Any exception,
    /// including cancellation or a null content type, counts as unreachable, so the login goes on
    /// without the local flag.
    /// </summary>
    private async Task<bool> CheckLocalReachability()
    {
      string url = String.Format("/device/login/{0}/localImg", deviceId);
      try
      {
        Log.DebugFormat("Sending reachability request to {0}", url);
        IWebServiceRequest request = client.CreateRequest("GET", RequestType.ApiCall, url);
        IWebServiceResponse response = await request.GetResponseAsync(cancelSource.Token);
        bool hasImage = response.ContentType.StartsWith("image/");
        Log.DebugFormat("Reachability request returned response of type {0}; reachable={1}",
          response.ContentType, hasImage);
        return hasImage;
      }
      catch (Exception e)
      {
        Log.Debug("Reachability request failed", e);
        return false;
      }
    }
  }
}
