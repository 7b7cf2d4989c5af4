/*
 * Puts the clock behind ITimeProvider; RealTimeProvider reads the system local and UTC time fresh
 * on each access.
 */
using System;

namespace LandaTia.Core
{

    public interface ITimeProvider
    {
        DateTime Now { get; }
        DateTime UtcNow { get; }
    }

    public class RealTimeProvider : ITimeProvider
    {
        public DateTime Now
        {
            get { return DateTime.Now; }
        }

        public DateTime UtcNow
        {
            get { return DateTime.UtcNow; }
        }
    }
}
