/*
 * Observer that is also told when a streamed reply was cut short, and at what time.
 */
using System;

namespace LandaTia.WebClient
{
    public interface ITruncatableStreamObserver<in T> : System.IObserver<T>
    {
        void OnTruncated(DateTime truncatedTime);
    }
}
