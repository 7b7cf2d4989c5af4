/*
 * Builds a one-shot or repeating timer on an IReactor's delayed scheduling. Set cancels any
 * pending expiry and schedules OnExpire with a fresh cancellation source, and Kill cancels it and
 * clears the state. OnExpire clears the handler before calling it. It reschedules only for a
 * repeating timer with a positive delay, and only if the handler did not call Set or Kill.
 */
using System;
using System.Threading;

namespace LandaTia.Core.Exec
{
    public class ReactorTimer
    {
        private readonly IReactor reactor;
        private CancellationTokenSource cancelSource;
        private TimeSpan delay;
        private bool repeat;
        private Action handler;
        /// <summary>
        /// Kill sets this, and Set calls Kill, so either one sets it. OnExpire clears it before the
        /// handler runs and checks it afterwards to see whether the handler changed the timer.
        /// </summary>
        private bool timerChanged;

        public ReactorTimer(IReactor reactor)
        {
            this.reactor = reactor;
        }

        public void Set(TimeSpan delay, Action handler, bool repeat = false)
        {
            Kill();
            this.delay = delay;
            this.handler = handler;
            this.repeat = repeat;
            cancelSource = new CancellationTokenSource();
            reactor.Schedule(OnExpire, delay, cancelSource.Token);
        }

        public void Kill()
        {
            if (cancelSource != null)
            {
                cancelSource.Cancel();
                cancelSource = null;
            }

            delay = TimeSpan.Zero;
            repeat = false;
            handler = null;
            timerChanged = true;
        }

        public bool IsSet
        {
            get { return handler != null; }
        }

        private void OnExpire()
        {
            timerChanged = false;
            Action saveHandler = handler;
            handler = null;
            bool saveRepeat = repeat;
            repeat = false;
            if (saveHandler != null)
            {
                saveHandler();
            }

            if (saveRepeat && !(timerChanged) && delay > TimeSpan.Zero)
            {
                repeat = true;
                handler = saveHandler;
                reactor.Schedule(OnExpire, delay, cancelSource.Token);
            }
        }
    }
}
