/*
 * Measures elapsed time with the Windows high-resolution performance counter through kernel32. The
 * constructor reads the counter frequency and calls Reset to record a base count. Elapsed turns
 * the counts since that base into a TimeSpan, and Reset restarts the measurement.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace LandaTia.Core
{

    /// <summary>
    ///     PrecisionTimer
    /// </summary>
    public class PrecisionTimer
    {
        // Counts per second - set by QueryPerformanceFrequency()
        private readonly long frequency;

        // The base time to work from

        private long baseCount;

        private const string DllName = "kernel32.dll";

        [DllImport(DllName, EntryPoint = "QueryPerformanceCounter")]
        [SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible",
            Justification = "This is intentionally to produce a static dll, so it doesn't make sense to have a dllexport attribute here")]
        private static extern int QueryPerformanceCounter(ref long count);

        [DllImport(DllName, EntryPoint = "QueryPerformanceFrequency")]
        [SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible",
            Justification = "This is intentionally to produce a static dll, so it doesn't make sense to have a dllexport attribute here")]
        private static extern int QueryPerformanceFrequency(ref long frequency);

        /// <summary>
        ///     Initializes a new instance of the <see cref="PrecisionTimer" /> class.
        /// </summary>
        public PrecisionTimer()
        {
            // The native call overwrites this with counts per second; 1000 is only the starting
            // value.
            frequency = 1000;
            QueryPerformanceFrequency(ref frequency);
            Reset();
        }

        /// <summary>
        ///     Gets the elapsed.
        /// </summary>
        public TimeSpan Elapsed
        {
            get
            {
                long currentCount = 0;
                QueryPerformanceCounter(ref currentCount);

                // Multiplying by TimeSpan.TicksPerSecond (10,000,000) before dividing keeps
                // sub-second precision. At a frequency of 10,000,000, a difference of 25,000,000
                // counts gives 25,000,000 ticks, or 2.5 seconds. The product must fit in a long.
                return new TimeSpan(((currentCount - baseCount) * TimeSpan.TicksPerSecond) / frequency);
            }
        }

        /// <summary>
        ///     Resets this instance.
        /// </summary>
        public void Reset()
        {
            QueryPerformanceCounter(ref baseCount);
        }
    }
}
