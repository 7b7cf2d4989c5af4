/*
 * Raises events inline, or, when a reactor is given, schedules the call on that reactor so the
 * handlers run later on its scheduler. Each overload copies the delegate into a local before the
 * null check, so a handler removed concurrently cannot leave a null to invoke. With no subscribers
 * nothing happens.
 */
using System;
using LandaTia.Core.Exec;

namespace LandaTia.Core
{
    public static class EventNotifier
    {
        public static void NotifyEvent(object sender, EventHandler eventHandler)
        {
            NotifyEvent(null, sender, eventHandler, EventArgs.Empty);
        }

        public static void NotifyEvent(IReactor reactor, object sender, EventHandler eventHandler, EventArgs eventArgs)
        {
            EventHandler copyEvent = eventHandler;
            // A null argument object is replaced by EventArgs.Empty; the generic overloads pass
            // eventArg through unchanged.
            EventArgs eventArgumentsCopy = eventArgs ?? EventArgs.Empty;
            if (copyEvent != null)
            {
                if (reactor != null)
                {
                    // The lambda captures the copies, so the scheduled call uses the handler list
                    // as it was when notified.
                    reactor.Schedule(() => copyEvent(sender, eventArgumentsCopy));
                }
                else
                {
                    copyEvent(sender, eventArgumentsCopy);
                }
            }
        }

        public static void NotifyEvent<T>(IReactor reactor, object sender, EventHandler<T> eventHandler, T eventArg)
        {
            EventHandler<T> copyEvent = eventHandler;
            if (copyEvent != null)
            {
                if (reactor != null)
                {
                    reactor.Schedule(() => copyEvent(sender, eventArg));
                }
                else
                {
                    copyEvent(sender, eventArg);
                }
            }
        }

        public static void NotifyEvent<T>(object sender, EventHandler<T> eventHandler, T eventArg)
        {
            EventHandler<T> copyEvent = eventHandler;
            if (copyEvent != null)
            {
                copyEvent(sender, eventArg);
            }
        }
    }
}
