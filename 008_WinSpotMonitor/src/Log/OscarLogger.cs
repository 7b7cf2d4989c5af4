using System;
using System.Diagnostics;
using System.Text;
using log4net.Repository;
using LandaTia.Video.Interfaces;
using LandaTia.Video.Oscar;
using ILog = log4net.Core.ILogger;

namespace WinSpotMonitor.Log
{
    /// <summary>
    /// Receives log messages from the LandaTia video library and forwards them into log4net, so
    /// library output follows the app's log4net configuration.
    /// </summary>
    public class OscarLogger : ILogTarget
    {
        /// <summary>
        /// Registering this instance makes the library start calling Write; call it once, since
        /// each call adds the same target again.
        /// </summary>
        public void Initialize()
        {
            Logging.AddLogTarget(this);
        }

        /// <summary>
        /// Configures the Oscar/OE Pro Core loggers from the Log4Net logger configuration
        /// </summary>
        public void Configure()
        {
            // Reset Oscar log levels to FATAL so we don't have to replicate a lot of Log4Net logic
            Logging.ResetLogLevels();

            // Only loggers that already exist in a repository are visited, so an "oecore" logger
            // that log4net has not created yet leaves its library level at Fatal.
            foreach (ILoggerRepository repository in log4net.LogManager.GetAllRepositories())
            {
                foreach (ILog logger in repository.GetCurrentLoggers())
                {
                    ConfigureLogger(logger);
                }
            }
        }

        private static void ConfigureLogger(ILog logger)
        {
            string loggerName = logger.Name;
            string subName = null;

            // Substring(7) strips the 7-character "oecore." prefix, e.g. "oecore.Network" becomes
            // the library logger name "Network".
            if (loggerName.StartsWith("oecore."))
            {
                subName = loggerName.Substring(7);
            }
            else if (loggerName != "oecore")
            {
                return; // Not for us, skip it
            }

            // The checks run from most verbose to least, so the most detailed level log4net allows
            // wins; a logger enabled for nothing, or only for Fatal, maps to Fatal.
            LogLevel level;
            if (logger.IsEnabledFor(log4net.Core.Level.Debug))
            {
                level = LogLevel.Debug;
            }
            else if (logger.IsEnabledFor(log4net.Core.Level.Info))
            {
                level = LogLevel.Info;
            }
            else if (logger.IsEnabledFor(log4net.Core.Level.Warn))
            {
                level = LogLevel.Warning;
            }
            else if (logger.IsEnabledFor(log4net.Core.Level.Error))
            {
                level = LogLevel.Error;
            }
            else
            {
                level = LogLevel.Fatal;
            }

            // Both a bare "oecore" logger and "oecore.default" set the library's global level
            // instead of a named logger's.
            if (subName != null && subName != "default")
            {
                Logging.SetLogLevel(subName, level);
            }
            else
            {
                Logging.SetLogLevel(level);
            }
        }

        /// <summary>
        /// Maps the LandaTia.Core message to a call to the Log4Net log system. Requires Configure be called at least once in order for logs to be written to all of the configured log targets.
        /// Oscar/OE Pro Core log output can also be configured independently via the LandaTia.Core.Logging.SetLogLevel methods.
        /// </summary>
        public void Write(DateTime time, string name, LogLevel level, int id, string message)
        {
            // The "oecore." prefix ties the output back to the loggers that ConfigureLogger reads,
            // so log4net settings on "oecore.*" control both sides.
            var logger = log4net.LogManager.GetLogger("oecore." + name);

            var logMessage = new StringBuilder();
            logMessage.Append('[').Append(name);
            // An id of zero or less is left out, giving "[name] message" instead of "[name:id]
            // message".
            if (id > 0)
            {
                logMessage.Append(':').Append(id);
            }
            logMessage.Append("] ").Append(message);

            switch (level)
            {
                case LogLevel.Fatal:
                    logger.Fatal(logMessage.ToString());
                    break;
                case LogLevel.Error:
                    logger.Error(logMessage.ToString());
                    break;
                case LogLevel.Warning:
                    logger.Warn(logMessage.ToString());
                    break;
                // The library's Notice level has no log4net match and is logged as Info.
                case LogLevel.Notice:
                case LogLevel.Info:
                    logger.Info(logMessage.ToString());
                    break;
                // Any other level, including Debug, is written as Debug.
                default:
                    logger.Debug(logMessage.ToString());
                    break;
            }
        }
    }
}
