/*
 * Drives one tile of a multi-video display. It holds the chosen camera, its DVR info and live
 * stream, owns a video pane created from the shared display, and reports changes through
 * VideoDisplayStateChanged, CameraRemoved, VideoDropped and RemoveAllCameras. Streaming is set up
 * in two stages. PrepareForFutureStreaming, reached through StartVideoStreaming or a
 * drag-and-drop, records the camera and builds StreamInfo. StartStreamingDisplay then starts
 * playback once a pane exists; Show creates that pane and Hide removes it. DVR status events, pane
 * status events and a callback rescheduled on the reactor keep the error, the gap flag and the
 * stream current, restarting playback when it has failed or gone idle.
 */
using System;
using System.Windows;
using System.Windows.Input;
using log4net;
using LandaTia.Core;
using LandaTia.Core.Exec;
using LandaTia.Video;
using LandaTia.Video.Interfaces;
using WinSpotMonitor.Events;
using WinSpotMonitor.Model;
using WinSpotMonitor.VisualState;
using WinSpotMonitor.ViewModels.Interfaces;

namespace WinSpotMonitor.ViewModels
{
    public class CameraVideoViewModel : ViewModelBase, ICameraVideoViewModel
    {
        /// <summary>
        /// Guards the camera, pane, stream and DVR fields. C# locks are reentrant, so nested calls
        /// under this lock do not block each other, such as StartVideoStreaming to
        /// PrepareForFutureStreaming to RemoveCamera to Disconnect.
        /// </summary>
        private readonly object cameraLock;
        private readonly IMultiVideoDisplay display;
        private readonly IDvrInfoManager dvrInfoManager;
        private readonly IOsdViewModel osdViewModel;
        private readonly OsdSettingsViewModel osdSettingsViewModel;
        private readonly IReactor reactor;
        private readonly IVideoRenderInfo renderInfo;
        private static readonly ILog Log = LogManager.GetLogger(typeof (CameraVideoViewModel));
        /// <summary>
        /// Delay between runs of CheckConnection. Each run schedules the next one on the reactor.
        /// </summary>
        public static readonly TimeSpan ReconnectCameraInterval = TimeSpan.FromMinutes(1);
        private ICameraData camera;
        /// <summary>
        /// The camera state seen when this view model last synced. UpdateStreamInfo compares it
        /// with the camera's current state to decide whether UpdateState must run.
        /// </summary>
        private CameraState cameraState;
        private bool isInGap;
        /// <summary>
        /// The stream that GetLiveStreamInfo last looked up. ChangeStream uses it to skip a request
        /// for the stream already shown. UpdateState uses it to restart streaming.
        /// </summary>
        private NamedCameraStream namedLiveStream;
        private ICommand removeAllCommand;
        private ICommand removeCommand;
        /// <summary>
        /// The stream name CheckConnection reconnects with.
        /// </summary>
        private StreamName currentStreamName;
        private IVideoPane videoPane;

        public int DisplayRow { get; set; }
        public int DisplayColumn { get; set; }
        public int DisplayRowSpan { get; set; }
        public int DisplayColumnSpan { get; set; }
        public FillMode DisplayFillMode { get; set; }

        
        public CameraVideoViewModel(IMultiVideoDisplay display, IOsdViewModel osdViewModel, OsdSettingsViewModel osdSettingsViewModel, IDvrInfoManager dvrInfoManager, IReactor reactor, IVideoRenderInfo renderInfo)
        {
            this.osdViewModel = osdViewModel;
            this.display = display;
            this.dvrInfoManager = dvrInfoManager;
            this.reactor = reactor;
            this.renderInfo = renderInfo;
            cameraLock = new object();
            isInGap = false;
            // Default tile geometry until the first Resize: 100 by 100 at the origin, spanning one
            // row and one column.
            Position = new Rect(0, 0, 100, 100);
            this.osdSettingsViewModel = osdSettingsViewModel;
            // Starts the reconnect loop. CheckConnection keeps rescheduling itself until
            // isDisposing is set.
            reactor.Schedule(CheckConnection,ReconnectCameraInterval);
            DisplayColumnSpan = 1;
            DisplayRowSpan = 1;
        }

        private bool isDisposing;

        public bool IsInGap
        {
            get { return isInGap; }
            private set { UpdateProperty(ref isInGap, value); }
        }

        public bool HasAccess
        {
            // Access is only denied with a camera present. Even then it is granted once DvrInfo,
            // StreamInfo and the live-view permission are all in place.
            get { return camera == null || HasDvrVideoPermission(); }
        }

        public bool HasError
        {
            get
            {
                if (camera == null)
                    return false;
                // The permission check also needs StreamInfo. For example, an out-of-service
                // camera makes GetLiveStreamInfo record an error and return null. StreamInfo stays
                // null, so this is false even though ErrorMessage is set.
                return ErrorMessage != null && HasDvrVideoPermission();
            }
        }

        public event EventHandler RemoveAllCameras;

        public event EventHandler<string> CameraRemoved;

        public event EventHandler<ICameraVideoViewModel> VideoDropped; 

        public bool HasVideo
        {
            get { return camera != null; }
        }

        public string ErrorMessage { get; private set; }

        public double Height
        {
            get { return Position.Height; }
        }

        public ICommand RemoveAll
        {
            // Created on first read. The command only raises RemoveAllCameras; the listener does
            // the removing.
            get { return removeAllCommand ?? (removeAllCommand = new RelayCommand(param => EventNotifier.NotifyEvent(this,RemoveAllCameras))); }
        }

        public IVideoRenderInfo VideoRenderInfo
        {
            get { return renderInfo; }
        }

        public Rect Position { get; private set; }

        public IOsdViewModel OsdViewModel
        {
            get { return osdViewModel; }
        }

        public MediaFormat MediaFormat
        {
            // A new MediaFormat is built from the pane's codec and resolution on each read. It is
            // null while no pane exists.
            get { return videoPane == null ? null : new MediaFormat(videoPane.VideoCodecType, videoPane.Resolution); }
        }

        public OsdSettingsViewModel OsdSettingsViewModel
        {
            get { return osdSettingsViewModel; }
        }

        public double Width
        {
            get { return Position.Width; }
        }

        public IDvrInfo DvrInfo { get; private set; }
        public ICommand Remove
        {
            // Can only run while both a camera and a pane exist.
            get { return removeCommand ?? (removeCommand = new RelayCommand(param => RemoveCamera(), param => camera != null && videoPane != null)); }
        }

        public void Hide()
        {
            // Disconnects before the pane is removed, so the stream stops on the pane that is
            // still registered. The camera and StreamInfo are kept, so a later Show can play them
            // again.
            Disconnect();
            RemoveVideoPane();
        }

        public void Resize(Rect newPosition)
        {
            lock (cameraLock)
            {
                // The position is stored even without a pane, so Show can apply it when it creates
                // one.
                Position = newPosition;
                if (videoPane != null)
                {
                    videoPane.RequestedPosition = newPosition;
                    videoPane.FillMode = DisplayFillMode;
                }
            }
            // A null property name tells WPF bindings that every property may have changed,
            // including Width and Height.
            OnPropertyChanged(null);
        }

        public void Show()
        {
            lock (cameraLock)
            {
                if (videoPane == null)
                {
                    // The pane is created lazily at the current Position. It is subscribed to
                    // status changes until RemoveVideoPane detaches it.
                    videoPane = display.CreatePane();
                    videoPane.RequestedPosition = Position;
                    videoPane.VideoStatusChanged += OnVideoStatusChanged;
                }
                // Playback starts only when nothing is already playing. A repeated Show therefore
                // does not restart a stream that has media present.
                if(camera != null && StreamInfo != null && HasDvrVideoPermission() && camera.Status == CameraStatus.Ok && videoPane.VideoStatus != MediaStatus.MediaPresent)
                { 
                    StartStreamingDisplay();
                }
                else if (camera != null && camera.Status == CameraStatus.Error)
                {
                    EventNotifier.NotifyEvent(this,VideoDisplayStateChanged, new VideoDisplayStateEventArgs(camera.Id, VideoDisplayState.Error));
                }
            }
        }

        private void CheckConnection()
        {
            if(videoPane != null)
            { 
                // Restarts when an error is reported or the pane has gone idle. With no camera or
                // no valid DvrInfo, StartVideoStreaming returns without doing anything.
                if (HasError || videoPane.VideoStatus == MediaStatus.Idle)
                {
                    StartVideoStreaming(camera, currentStreamName, DvrInfo);
                }
            }
            // After OnDisposeManagedResources sets the flag, a pending run still executes once. It
            // finds no pane and does not schedule another.
            if(!isDisposing)
            { 
                reactor.Schedule(CheckConnection,ReconnectCameraInterval);
            }
        }

        private void StartVideoStreaming(StreamName streamName)
        {
            StartVideoStreaming(camera,streamName,DvrInfo);
        }

        public void StartVideoStreaming(ICameraData newCamera, StreamName streamName, IDvrInfo cameraDvrInfo)
        {
            // A missing or not-valid DVR connection leaves everything unchanged, including the
            // current camera.
            if (cameraDvrInfo == null || cameraDvrInfo.Status != WinSpotMonitor.ConnectionStatus.Valid)
                return;
            lock (cameraLock)
            {
                if (newCamera != null)
                {
                    PrepareForFutureStreaming(newCamera, streamName, cameraDvrInfo);
                    // Without a pane, the camera and stream are only recorded. Show starts them
                    // later.
                    if (videoPane != null && StreamInfo != null && HasDvrVideoPermission())
                    {
                        StartStreamingDisplay();
                    }
                    // Unregistering first pairs each registration with the removal of the earlier
                    // one. Repeated starts for the same DVR therefore do not add handlers one
                    // after another.
                    dvrInfoManager.UnregisterStatusChanged(DvrInfo.Dvr, OnDvrStatusChanged);
                    dvrInfoManager.RegisterStatusChanged(DvrInfo.Dvr, OnDvrStatusChanged);
                    NotifyAllPropertiesChanged();
                }
            }
        }

        /// <summary>
        /// Expects a non-null camera and DvrInfo with a Dvr. Reusing the current camera only
        /// disconnects it. A different camera first goes through RemoveCamera, which raises
        /// CameraRemoved for the old one. StreamInfo ends up null when no stream can be built.
        /// </summary>
        public void PrepareForFutureStreaming(ICameraData cameraToStreamLater, StreamName streamName, IDvrInfo cameraDvrInfo)
        {
            if (camera != null)
            {
                if (camera == cameraToStreamLater)
                {
                        Disconnect();
                        EventNotifier.NotifyEvent(this, VideoDisplayStateChanged, new VideoDisplayStateEventArgs(camera.Id, VideoDisplayState.VideoHidden));
                        
                }
                else
                {
                    RemoveCamera();
                }
            }
            DvrInfo = cameraDvrInfo;
            IsInGap = false;
            camera = cameraToStreamLater;
            cameraState = camera.State;
            osdViewModel.CameraName = camera.Name;
            osdViewModel.ShowRelayError = DvrInfo.ConnectionType.Equals(VideoConnectionType.ManualNat);
            currentStreamName = streamName;
            StreamInfo = GetLiveStreamInfo(camera, streamName, DvrInfo.Dvr.ResolvedIpAddress);
        }


        /// <summary>
        /// Stops playback but keeps the pane and camera. It points StreamInfo at the chosen stream
        /// without starting it.
        /// </summary>
        public void DisconnectStreamState(StreamName selectedStreamName)
        {
            Disconnect();
            EventNotifier.NotifyEvent(this,VideoDisplayStateChanged, new VideoDisplayStateEventArgs(camera.Id, VideoDisplayState.VideoHidden));
            currentStreamName = selectedStreamName;
            // StreamInfo follows the selected stream, so the next Show plays it.
            StreamInfo = GetLiveStreamInfo(camera, selectedStreamName, DvrInfo.Dvr.ResolvedIpAddress);

        }

        public void UpdateStreamInfo()
        {
            // This if has no braces and guards the whole lock block.
            if(camera != null && videoPane != null)
            lock (cameraLock)
            {
                Size? currentSize = osdViewModel.Resolution;
                Size? newSize = videoPane.Resolution;
                // Sizes count as changed when only one side has a value, or when both have values
                // that differ. For example, an OSD size of 1280x720 against a pane size of
                // 1920x1080 is a change; two nulls are not. The values are read before the OSD is
                // updated from the pane.
                bool hasChanged = currentSize.HasValue != newSize.HasValue || currentSize.HasValue && currentSize.GetValueOrDefault() != newSize.GetValueOrDefault();
                osdViewModel.UpdateStreamInfo(videoPane, camera);
                if (hasChanged)
                {
                    // Reapplies the same position and fill mode and raises a change for every
                    // property, so bindings pick up the new resolution.
                    Resize(Position);
                }
                if (camera != null && camera.State != cameraState)
                {
                    UpdateState();
                }
            }

        }
        public void ChangeStream(StreamName streamName)
        {
            lock (cameraLock)
            {
                if (camera != null && DvrInfo != null && namedLiveStream != null)
                {
                    // Requesting the stream already in namedLiveStream does nothing.
                    // GetLiveStreamInfo below replaces namedLiveStream.
                    if (!namedLiveStream.StreamName.Equals(streamName))
                    {
                        StreamInfo = GetLiveStreamInfo(camera, streamName, DvrInfo.Dvr.ResolvedIpAddress);
                        if (StreamInfo != null && videoPane != null)
                        {
                            try
                            {
                                // With media already playing, the URL is switched on the same
                                // pane. Otherwise a full start is done.
                                if(videoPane.VideoStatus == MediaStatus.MediaPresent)
                                    videoPane.SwitchLiveStream(StreamInfo.RtspUrl); 
                                else
                                    StartVideoStreaming(camera,streamName,DvrInfo);
                            }
                            catch (Exception ex)
                            {
                                // On any failure, the pane is disconnected and streaming is
                                // started again from scratch on the new stream.
                                Log.ErrorFormat("attempting restart after exception {0} for camera {1}",ex,camera.Name);
                                Disconnect();
                                StartVideoStreaming(camera,streamName,DvrInfo);
                            }
                            
                        }
                    }
                }
            }
        }

        public void UpdateDvrInfo(DvrInfo updatedDvrInfo, StreamName streamName)
        {
            lock (cameraLock)
            {
                DvrInfo = updatedDvrInfo;
                if (DvrInfo.Status == WinSpotMonitor.ConnectionStatus.Valid)
                {
                    // A valid DVR connection with an error pending triggers a restart of the
                    // stream.
                    if (HasError)
                    {
                        StartVideoStreaming(camera, streamName, DvrInfo); 
                    }
                }
                // Keeps the camera's name in step with the DVR's camera list. A camera no longer
                // listed is removed. With no camera at all, RemoveCamera only clears the OSD and
                // the viewport.
                ICameraData matchingCam = camera == null ? null : DvrInfo.Cameras.Find(c => c.Id == camera.Id);
                if (camera != null && matchingCam != null)
                {
                    camera.Name = matchingCam.Name;
                }
                else
                {
                    RemoveCamera();    
                }
            }
        }

        public CameraVideoVisualState VisualState
        {
            get
            {
                // A snapshot of the camera, DVR and stream identifiers, taken under the lock.
                // Fields stay unset when the matching object is missing.
                var settings = new CameraVideoVisualState();
                lock (cameraLock)
                {
                    if(camera != null)
                        settings.CameraId = camera.Id;
                    if (DvrInfo != null && DvrInfo.Dvr != null)
                    {
                        settings.CloudDvrId = DvrInfo.Dvr.CloudId;
                        settings.DvrId = DvrInfo.Dvr.DvrId;
                    }
                    if (StreamInfo != null)
                    {
                        settings.DvrHostName = StreamInfo.DvrIpAddress;
                        if(StreamInfo.RtspUrl != null)
                            settings.StreamUrl = StreamInfo.RtspUrl.OriginalString;
                    }
                }
                return settings;
            }
        }

        public StreamInfo StreamInfo { get; private set; }

        public string CameraName
        {
            get { return camera == null ? string.Empty : camera.Name; }
        }

        public string CameraId
        {
            get { return camera == null ? string.Empty : camera.Id; }
        }

        public event EventHandler<VideoDisplayStateEventArgs> VideoDisplayStateChanged;

        private void OnDvrStatusChanged(object sender, WinSpotMonitor.ConnectionStatus connectionStatus)
        {
            lock (cameraLock)
            {
                // Camera might have been removed from mosaic
                if (DvrInfo != null && DvrInfo.Cameras != null && camera != null)
                {
                    ICameraData matchingCam = DvrInfo.Cameras.Find(c => c.Id == camera.Id);
                    if (matchingCam != null)
                    {
                        camera.Name = matchingCam.Name;
                        CameraState curCameraState = matchingCam.State;
                        CameraStatus curStatus = matchingCam.Status;
                        // The DVR's state and status are copied onto this view model's own camera
                        // object. UpdateState runs only when one of them differs.
                        if (camera.State != curCameraState || camera.Status != curStatus)
                        {
                            camera.State = curCameraState;
                            camera.Status = curStatus;
                            UpdateState();
                        }
                    }
                    else
                    {
                        Log.ErrorFormat("camera id: {0} not found for dvr {1}", camera.Id, DvrInfo.Dvr.DisplayName);
                        RemoveCamera();
                    }
                }
                // Any connection status other than Valid sets this error, even after the camera
                // has been removed above.
                if (connectionStatus != WinSpotMonitor.ConnectionStatus.Valid)
                {
                    SetError(MediaErrorType.UTCMismatch.ToString());
                }
            }
        }

        private void UpdateState()
        {
            if (camera != null)
            {
                lock (cameraLock)
                {
                    cameraState = camera.State;
                    IsInGap = false;
                    // An out-of-service camera records an error and stops playback. The checks
                    // below may still replace the error message.
                    if (cameraState == CameraState.OutOfService)
                    {
                        SetError("OutOfServiceCameraTitle");
                        Disconnect();
                        EventNotifier.NotifyEvent(this, VideoDisplayStateChanged, new VideoDisplayStateEventArgs(camera.Id, VideoDisplayState.Error));
                    }
                    // A missing-stream-data error from the pane overrides the camera's own status.
                    // Before Show, or after Hide, there is no pane to ask.
                    if (videoPane?.VideoErrorType == MediaErrorType.NoStreamData)
                    {
                        SetError(videoPane.VideoErrorType);
                    }
                    else if (camera.Status == CameraStatus.Error)
                    {
                        CameraStatusError();
                    }
                    else if (camera.Status == CameraStatus.Ok && videoPane?.VideoStatus == MediaStatus.MediaPresent)
                    {
                        EventNotifier.NotifyEvent(this, VideoDisplayStateChanged, new VideoDisplayStateEventArgs(camera.Id, VideoDisplayState.VideoShowing));
                        ClearError();

                    }
                    // After each state sync, streaming is restarted with the stream last looked
                    // up, as long as one was found.
                    if (namedLiveStream != null)
                        StartVideoStreaming(namedLiveStream.StreamName);
                }
            }
        }

        private void CameraStatusError()
        {
            SetError("CameraError");
            EventNotifier.NotifyEvent(this, VideoDisplayStateChanged, new VideoDisplayStateEventArgs(camera.Id, VideoDisplayState.Error));
            Disconnect();
        }

        /// <summary>
        /// All three conditions are needed: DVR info, a built StreamInfo and the live-view
        /// permission.
        /// </summary>
        private bool HasDvrVideoPermission()
        {
            return DvrInfo != null && StreamInfo != null && DvrInfo.HasViewLivePermission;
        }

        private void StartStreamingDisplay()
        {
           if(camera != null)
            {
                string message = null;
                // Read outside the lock. DvrInfo must be set, which holds on every path that has a
                // camera.
                var dvr = DvrInfo.Dvr;
                lock (cameraLock)
                {
                    // A local connection streams straight from the DVR address in StreamInfo; any
                    // other defined type goes through the cloud device and company ids. With a
                    // NotConnected type no attempt is made, and message stays null.
                    if (dvr.ClientConnectionType == LandaTia.WebClient.ConnectionType.Direct)
                    {
                        Log.DebugFormat("Attempting {0} connection for streaming from {1} ({2}).", dvr.ClientConnectionType, camera.Name, camera.Id);
                        // StartStreaming returns a message that this method treats as an error
                        // report; null counts as a successful start.
                        message = display.StartStreaming(StreamInfo, videoPane, dvrInfoManager.GetDvrSyncId(dvr));
                    }
                    else if (dvr.ClientConnectionType != LandaTia.WebClient.ConnectionType.NotConnected)
                    {
                        Log.DebugFormat("Attempting {0} connection for streaming from {1} ({2}) for device {3}.", dvr.ClientConnectionType, camera.Name, camera.Id, dvr.CloudId);
                        message = display.StartStreaming(dvr.CloudId, dvr.CompanyId, StreamInfo, videoPane,dvrInfoManager.GetDvrSyncId(dvr));
                    }

                    // The pane may not yet report media right after the start. In that case no
                    // event is raised here, and OnVideoStatusChanged raises VideoShowing once the
                    // pane's status changes.
                    if (message == null && camera.Status == CameraStatus.Ok &&
                        videoPane != null && videoPane.VideoStatus == MediaStatus.MediaPresent)
                    {
                        ClearError();
                        EventNotifier.NotifyEvent(this,VideoDisplayStateChanged, new VideoDisplayStateEventArgs(camera.Id, VideoDisplayState.VideoShowing));
                    }
                    else if (message != null)
                    {
                        SetError("StartVideoStreamingError");
                        Log.Error(string.Format("Error Starting video Streaming: {0}", message));

                    }
                    else if (camera.Status != CameraStatus.Ok)
                    {
                        CameraStatusError();
                    }
                }
            }
        }
        
        public bool HandleDataDrop(IDataObject dataObject)
        {
            // A dropped camera takes priority. Streaming starts first, then VideoDropped carries
            // any view model dropped along with it, which may be null. If StartVideoData is
            // present but does not cast, the drop is not handled and false is returned.
            if (dataObject.GetDataPresent(typeof(StartVideoData)))
            {
                var startVideoData = dataObject.GetData((typeof(StartVideoData))) as StartVideoData;
                if (startVideoData != null)
                {
                    StartVideoStreaming(startVideoData.Camera, startVideoData.StreamName, startVideoData.DvrInfo);
                    EventNotifier.NotifyEvent(this,VideoDropped,dataObject.GetData(typeof(ICameraVideoViewModel)) as ICameraVideoViewModel);
                    return true;
                }
            }
            else if (dataObject.GetDataPresent(typeof(ICameraVideoViewModel)))
            {
                // Only a tile was dropped. The listener is told, and nothing starts streaming
                // here.
                EventNotifier.NotifyEvent(this,VideoDropped,dataObject.GetData(typeof(ICameraVideoViewModel)) as ICameraVideoViewModel);
                return true;
            }
            return false;
        }

        private void SetError(string message)
        {
            // Setting the same message again does nothing, so listeners don't get repeated Error
            // events or property changes.
            if (message == ErrorMessage)
                return;
            try
            {
                ErrorMessage = message;
                if(camera != null)
                { 
                    EventNotifier.NotifyEvent(this,VideoDisplayStateChanged,new VideoDisplayStateEventArgs(camera.Id,VideoDisplayState.Error)); 
                }
            }
            catch (Exception ex)
            {
                // An exception from an event handler is logged. The property notifications below
                // still run.
                Log.Error(ex);
            }
            OnPropertyChanged("HasError");
            OnPropertyChanged("ErrorMessage");
        }

        private void ClearError()
        {
            // Notifies listeners only when an error was actually set.
            if (ErrorMessage != null)
            {
                ErrorMessage = null;
                OnPropertyChanged("HasError");
                OnPropertyChanged("ErrorMessage");
            }
        }

        private StreamInfo GetLiveStreamInfo(ICameraData cameraObj, StreamName streamName, string dvrHostName)
        {
            StreamInfo streamInfo = null;
            lock (cameraLock)
            {
                if (cameraObj != null)
                {
                    // namedLiveStream is updated before the out-of-service check, so it follows
                    // the requested stream even when no StreamInfo is returned.
                    namedLiveStream = cameraObj.GetStream(streamName);
                    if (cameraObj.State == CameraState.OutOfService)
                    {
                        SetError("OutOfServiceCameraTitle");
                        return null;
                    }
                    if (namedLiveStream != null)
                    {
                        currentStreamName = streamName;
                        // DvrInfo must already be set, because the port and secure flag come from
                        // its Dvr.
                        streamInfo = new StreamInfo(cameraObj.Id, namedLiveStream.LogicalName, dvrHostName, namedLiveStream.StreamUrl, DvrInfo.Dvr.Port, DvrInfo.Dvr.SecureHttp);
                    }
                    else
                    {
                        SetError("NoStreamAvailableMessage");
                        Log.Error(string.Format("No streams available for Camera: {0}, IpAddress: {1}, DvrHostName: {2}.  Requested stream was {3}.",
                                                cameraObj.Name,cameraObj.IpAddress,dvrHostName,streamName));
                    }
                }
            }

            return streamInfo;
        }

        protected override void OnDisposeManagedResources()
        {
            if (DvrInfo != null && DvrInfo.Dvr != null)
            {
                dvrInfoManager.UnregisterStatusChanged(DvrInfo.Dvr, OnDvrStatusChanged);
            }
            // Set before the camera is removed, so the reconnect loop stops scheduling itself.
            isDisposing = true;
            // The camera is removed before the pane, so its Disconnect and ClearViewPort still
            // reach a live pane.
            RemoveCamera();
            osdViewModel.Clear(); 
            RemoveVideoPane();   
        }

        private void OnVideoStatusChanged(object sender, EventArgs e)
        {
            if (videoPane != null)
            {
                // The tile is in a gap only while the pane reports no media present. Any other
                // status clears the flag.
                IsInGap = videoPane.VideoStatus == MediaStatus.NoMediaPresent;
                if (videoPane.VideoStatus == MediaStatus.Error)
                {
                    SetError(videoPane.VideoErrorType);
                }
                else if (camera != null && camera.Status == CameraStatus.Ok && videoPane.VideoStatus == MediaStatus.MediaPresent)
                {
                    EventNotifier.NotifyEvent(this, VideoDisplayStateChanged, new VideoDisplayStateEventArgs(camera.Id, VideoDisplayState.VideoShowing));
                    ClearError();
                }
            }
        }

        private void SetError(MediaErrorType videoErrorType)
        {
            SetError(videoErrorType.Equals(MediaErrorType.UnknownError) ? MediaErrorType.UTCMismatch.ToString() : videoErrorType.ToString());
        }

        private void Disconnect()
        {
            lock (cameraLock)
            {
                if (videoPane != null)
                {
                    try
                    {
                        // Fisheye is turned off before the pane disconnects. A failure is only
                        // logged; the OSD is cleared either way, and the camera and pane are kept.
                        videoPane.DisableFisheye();
                        videoPane.Disconnect();
                    }
                    catch (Exception e)
                    {
                        Log.ErrorFormat("Problem disconnecting from VideoPane message {0}", e.Message);
                    }
                }

                osdViewModel.Clear();
            }
        }

        private void RemoveCamera()
        {
            lock (cameraLock)
            {
                osdViewModel.Clear();
                if (videoPane != null)
                {
                    videoPane.ClearViewPort();
                }
                if (camera != null)
                {
                    EventNotifier.NotifyEvent(this, VideoDisplayStateChanged, new VideoDisplayStateEventArgs(camera.Id, VideoDisplayState.VideoHidden));
                    // The id is captured before the camera is cleared, so CameraRemoved can still
                    // report it.
                    var removedCameraId = camera.Id;
                    Disconnect();
                    ClearError();

                    camera = null;
                    StreamInfo = null;
                    IsInGap = false;
                    // Stops DVR status callbacks for a camera this tile no longer shows.
                    dvrInfoManager.UnregisterStatusChanged(DvrInfo.Dvr,OnDvrStatusChanged);
                    DvrInfo = null;
                    NotifyAllPropertiesChanged();
                    EventNotifier.NotifyEvent(this, CameraRemoved, removedCameraId);
                }
            }
        }

        private void RemoveVideoPane()
        {
            lock (cameraLock)
            {
                // The camera is kept, so Show can create a new pane and play it again.
                if (camera != null)
                    EventNotifier.NotifyEvent(this, VideoDisplayStateChanged, new VideoDisplayStateEventArgs(camera.Id, VideoDisplayState.VideoHidden));
                if (videoPane != null)
                {
                    // The pane is taken off the display and detached from OnVideoStatusChanged
                    // before it is disposed, so no status event reaches this view model from a
                    // disposed pane.
                    display.RemovePane(videoPane);
                    videoPane.VideoStatusChanged -= OnVideoStatusChanged;
                    videoPane.Dispose();
                    videoPane = null;
                }
            }
        }

        public MediaStatus GetVideoStatus()
        {
            return videoPane.VideoStatus;
        }

    }
}
