using System;
using LandaTia.Core;

namespace WinSpotMonitor
{
    /// <summary>
    /// Wraps a stream token with a local deadline so callers can tell when to fetch a new one.
    /// </summary>
    class StreamTokenInfo
    {
        private readonly ITimeProvider timeProvider;
        private readonly DateTime expirationDate;

        public StreamTokenInfo(StreamToken streamToken, ITimeProvider timeProvider)
        {
            this.timeProvider = timeProvider;
            StreamToken = streamToken;

            // 10 seconds is subtracted to allow for a retrieval of the stream token that happens immediately before expity
            var secondsToSubtract = streamToken.ExpirySeconds > 10 ? streamToken.ExpirySeconds - 10 : streamToken.ExpirySeconds;
            this.expirationDate = timeProvider.Now.AddSeconds(secondsToSubtract);
        }

        public StreamToken StreamToken
        {
            get;set;
        }

        /// <summary>
        /// True only once the clock is strictly past the deadline.
        /// </summary>
        public bool Expired()
        {
            return timeProvider.Now > expirationDate;
        }
    }
}
