/*
 * Checks two start-up pieces against real files and named system objects. A log.config written to
 * a fresh temporary folder drives log4net and the video library's log levels, and rewriting that
 * file is picked up while the test keeps logging. A unique instance id shows that only the first
 * SingleInstance claim succeeds until Cleanup frees the id. The log test reads events from the one
 * MemoryAppender the config declares, so it depends on the repository being reloaded from that
 * file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using log4net;
using log4net.Appender;
using log4net.Core;
using LandaTia.Video.Interfaces;
using LandaTia.Video.Oscar;
using Microsoft.Shell;
using WinSpotMonitor.Log;
using Xunit;

namespace SpotMonitor.Tests
{
    /// <summary>
    /// The start of the program beneath its WPF parts: logging from log.config, the single instance.
    /// </summary>
    [Collection("video log")]
    public class ProgramStartTests
    {
        /// <summary>
        /// Template for log.config: the root logs everything from DEBUG into a MemoryAppender, and
        /// {0} becomes the level of the oecore logger, under which the library's messages arrive;
        /// e.g. INFO hides Debug writes, and ERROR also hides Warning.
        /// </summary>
        private const string LogConfig =
            "<log4net><appender name=\"Memory\" type=\"log4net.Appender.MemoryAppender\" />" +
            "<root><level value=\"DEBUG\" /><appender-ref ref=\"Memory\" /></root>" +
            "<logger name=\"oecore\"><level value=\"{0}\" /></logger></log4net>";

        /// <summary>
        /// Minimal application for SingleInstance; accepting every forwarded argument list is all a
        /// later launch needs in order to signal it.
        /// </summary>
        private class App : ISingleInstanceApp
        {
            public bool SignalExternalCommandLineArgs(System.Collections.Generic.IList<string> args)
            {
                return true;
            }
        }

        /// <summary>
        /// Matching by the end of the rendered text skips the "[net:3] " style prefix the library
        /// puts before each message; null tells callers to try again.
        /// </summary>
        private static LoggingEvent[] Logged(string message)
        {
            // While log4net reloads, the repository has no appender for a moment.
            var memory = LogManager.GetRepository().GetAppenders().OfType<MemoryAppender>().SingleOrDefault();
            return memory == null ? null : memory.GetEvents().Where(e => e.RenderedMessage.EndsWith(message)).ToArray();
        }

        /// <summary>
        /// A reload under way holds the file open for reading, which refuses a writer for a moment.
        /// </summary>
        private static bool TryWrite(string path, string level)
        {
            try
            {
                File.WriteAllText(path, string.Format(LogConfig, level));
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        [Fact]
        public void LogConfigConfiguresLog4netAndTheVideoLibraryLogAndIsReloadedWhenChanged()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "log.config");
            File.WriteAllText(path, string.Format(LogConfig, "INFO"));
            LogConfigMonitor monitor = null;
            try
            {
                monitor = new LogConfigMonitor(path);
                Logging.Write("net", LogLevel.Info, 3, "first");
                Logging.Write("net", LogLevel.Debug, 3, "hidden");
                LoggingEvent logged = Logged("first").Single();
                Assert.Equal("oecore.net", logged.LoggerName);
                Assert.Equal(Level.Info, logged.Level);
                Assert.Equal("[net:3] first", logged.RenderedMessage);
                Assert.Empty(Logged("hidden"));

                // The watcher may be reading the file, so the write is retried for up to five
                // seconds instead of failing on the first IOException.
                Assert.True(SpinWait.SpinUntil(() => TryWrite(path, "ERROR"), 5000));
                int round = 0;
                // Each round writes a numbered Warning and Error, so events left from earlier
                // rounds before the reload took effect cannot satisfy the check. It passes once
                // this round's Error is kept and its Warning is absent; ?.Length == 0 also rejects
                // a null while the appender is missing.
                Assert.True(SpinWait.SpinUntil(() =>
                {
                    round++;
                    Logging.Write("net", LogLevel.Warning, 0, "after " + round);
                    Logging.Write("net", LogLevel.Error, 0, "failure " + round);
                    LoggingEvent[] failure = Logged("failure " + round);
                    return failure != null && failure.Length == 1 && failure[0].Level == Level.Error
                        && Logged("after " + round)?.Length == 0;
                }, 10000));
            }
            finally
            {
                if (monitor != null)
                {
                    monitor.Dispose();
                }
                // Log levels are process-wide, so they are reset for the other tests of the
                // collection.
                Logging.ResetLogLevels();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void OnlyTheFirstInstanceRunsAndALaterLaunchSignalsIt()
        {
            string unique = Guid.NewGuid().ToString();
            // A fresh GUID keeps the id apart from any other run.
            Assert.True(SingleInstance<App>.InitializeAsFirstInstance(unique));
            try
            {
                Stopwatch signal = Stopwatch.StartNew();
                // A second claim on the same id fails, and signalling the first instance must
                // return within four seconds.
                Assert.False(SingleInstance<App>.InitializeAsFirstInstance(unique));
                Assert.True(signal.ElapsedMilliseconds < 4000);
            }
            finally
            {
                SingleInstance<App>.Cleanup();
            }
            // After Cleanup the id can be claimed again, and it is released at once.
            Assert.True(SingleInstance<App>.InitializeAsFirstInstance(unique));
            SingleInstance<App>.Cleanup();
        }
    }
}
