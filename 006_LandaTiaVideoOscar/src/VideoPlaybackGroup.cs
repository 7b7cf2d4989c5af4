/*
 * Relays completion and state callbacks from a native player to managed code. Start and step
 * completions each go to a handler held in a field, which is called once with the success flag and
 * then cleared. State changes are raised as the PlaybackStateChanged event with this object as
 * sender. Disposal resets native state, and the explicit path also disposes the player holder in a
 * finally block.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using LandaTia.Video.Interfaces;

namespace LandaTia.Video.Oscar
{
    public partial class VideoPlaybackGroup : IVideoPlaybackGroup
    {
        private EventHandler playbackStateChanged;

        public virtual event EventHandler PlaybackStateChanged
        {
            // Synchronized add and remove lock on this instance, so concurrent subscribers cannot
            // lose each other's handlers when the delegate is recombined.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.playbackStateChanged = (EventHandler)Delegate.Combine(this.playbackStateChanged, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.playbackStateChanged = (EventHandler)Delegate.Remove(this.playbackStateChanged, value);
            }
        }

        private OscarContext context;

        private readonly NativePlayer player;

        private NativeOperationDelegateAdapter startDelegateAdapter;

        private NativeOperationDelegateAdapter stepDelegateAdapter;

        private VideoStatusDelegateAdapter playbackStateDelegateAdapter;

        private Action<Boolean> startCompleteHandler;

        private Action<Boolean> stepCompleteHandler;

        private void CriticalDispose()
        {
            this.CriticalDisposeCore();
        }

        protected virtual void raise_PlaybackStateChanged(Object sender, EventArgs e)
        {
            // Reading the delegate into a local first means a handler removed on another thread
            // between the null check and the call cannot leave a null to invoke.
            var evt = this.playbackStateChanged;
            if (evt != null)
            {
                evt(sender, e);
            }
        }

        private void onStepComplete([MarshalAs(UnmanagedType.U1)] Boolean success)
        {
            // When no step handler is set, a completion is ignored; otherwise the handler is
            // called and the field cleared, so the same handler never runs for a second
            // completion.
            var evt = this.stepCompleteHandler;
            if (evt != null)
            {
                evt(success);
                this.stepCompleteHandler = null;
            }
        }

        private void onStartComplete([MarshalAs(UnmanagedType.U1)] Boolean success)
        {
            // Same one-shot rule as for steps: the start handler is called at most once per
            // assignment and the field is then set to null.
            var evt = this.startCompleteHandler;
            if (evt != null)
            {
                evt(success);
                this.startCompleteHandler = null;
            }
        }

        /// <summary>
        /// Turns the native parameterless callback into a standard event with empty arguments.
        /// </summary>
        private void onPlaybackStateChanged()
        {
            this.raise_PlaybackStateChanged(this, EventArgs.Empty);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            // The player holder is disposed in the finally block, so it is released even if the
            // reset throws; the finalizer path does only the reset.
            if (disposing)
            {
                try
                {
                    this.CriticalDispose();
                }
                finally
                {
                    this.player.Dispose();
                }
            }
            else
            {
                this.CriticalDisposeCore();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // The explicit dispose has already done the cleanup, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }
    }
}
