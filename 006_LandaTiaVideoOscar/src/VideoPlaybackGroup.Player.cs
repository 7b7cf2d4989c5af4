/*
 * Drives a native player that plays a group of stream controllers together, live or from a time,
 * with pause, speed and stepping. The constructor wraps the completion and state callbacks in
 * native delegate adapters and gives the state adapter to the player. Start and Step store the
 * caller's handler in a field before starting the native operation, whose adapter then calls
 * onStartComplete or onStepComplete. Streams must be added as OspStreamController instances.
 */
using System;
using LandaTia.Video.Interfaces;

namespace LandaTia.Video.Oscar
{
    public partial class VideoPlaybackGroup
    {
        public VideoPlaybackGroup(IOscarContext context)
        {
            this.context = (OscarContext)context;
            // The adapters are held in fields, so they stay referenced for as long as the group.
            this.startDelegateAdapter = new NativeOperationDelegateAdapter(onStartComplete);
            this.stepDelegateAdapter = new NativeOperationDelegateAdapter(onStepComplete);
            this.playbackStateDelegateAdapter = new VideoStatusDelegateAdapter(onPlaybackStateChanged);
            this.player = new NativePlayer(this.playbackStateDelegateAdapter);
        }

        public virtual double Speed
        {
            get { return this.player.op_MemberSelection().Speed; }
            set { this.player.op_MemberSelection().Speed = value; }
        }

        public virtual bool Started
        {
            // True only in the Started state; a paused group reports Paused separately.
            get { return this.State == PlaybackState.Started; }
        }

        public virtual PlaybackState State
        {
            get { return this.player.op_MemberSelection().State; }
        }

        public virtual bool IsLive
        {
            get { return this.player.op_MemberSelection().IsLive; }
        }

        public virtual bool Paused
        {
            get { return this.player.op_MemberSelection().Paused; }
        }

        public virtual DateTime? PlaybackTime
        {
            get { return this.player.op_MemberSelection().Time; }
        }

        public virtual void Add(IStreamController streamController)
        {
            // The cast requires an OspStreamController; other implementations throw
            // InvalidCastException.
            this.player.op_MemberSelection().Streams.Add(((OspStreamController)streamController).Native);
        }

        public virtual void SetIndexStreamController(IStreamController streamController)
        {
            var controller = streamController as OspStreamController;
            // Passing null or a non-Osp controller clears the index stream instead of throwing.
            this.player.op_MemberSelection().IndexStream = controller != null ? controller.Native : null;
        }

        public virtual void StartLive()
        {
            this.player.op_MemberSelection().StartLive();
        }

        public virtual void Start(Action<bool> completeHandler, DateTime startTime, bool skipToNext)
        {
            // Only one start handler is kept. A second Start before the first completes replaces
            // it.
            this.startCompleteHandler = completeHandler;
            this.player.op_MemberSelection().Start(startTime, this.startDelegateAdapter);
        }

        public virtual void SetPaused(bool paused)
        {
            this.player.op_MemberSelection().Paused = paused;
        }

        public virtual void Step(Action<bool> completeHandler, Direction stepDirection)
        {
            // Like Start, one handler field: overlapping steps keep only the latest handler.
            this.stepCompleteHandler = completeHandler;
            this.player.op_MemberSelection().Step(stepDirection, this.stepDelegateAdapter);
        }

        public virtual void Reset()
        {
            this.player.op_MemberSelection().Reset();
        }

        private void CriticalDisposeCore()
        {
            // Releases the native player; the properties above go through the player and are not
            // meant for use after this.
            this.player.reset();
        }
    }
}
