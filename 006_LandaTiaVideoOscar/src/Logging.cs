/*
 * Routes log messages from named loggers to every registered target, filtering by a per-name level
 * or else a shared default level. All shared state (targets, per-name levels, default level) is
 * read and written under one lock. Write decides and snapshots the targets under the lock, then
 * calls the targets outside it. ResetLogLevels drops every per-name level and restores the
 * default.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using LandaTia.Video.Interfaces;

namespace LandaTia.Video.Oscar
{
    /// <summary>
    /// The video library's log: every message at or above its logger's level goes to each target.
    /// A logger's level is the one set for its name, else the default level.
    /// </summary>
    public static class Logging
    {
        /// <summary>
        /// The level the default returns to on ResetLogLevels.
        /// </summary>
        private const LogLevel DefaultLevel = LogLevel.Fatal;

        private static readonly object Sync = new object();
        private static readonly List<ILogTarget> Targets = new List<ILogTarget>();
        private static readonly Dictionary<string, LogLevel> Levels = new Dictionary<string, LogLevel>();
        private static LogLevel defaultLevel = DefaultLevel;

        public static void AddLogTarget(ILogTarget target)
        {
            lock (Sync)
            {
                Targets.Add(target);
            }
        }

        /// <summary>
        /// Adds a target writing to the attached debugger's output.
        /// </summary>
        public static void AddWinDbgWriter()
        {
            AddLogTarget(new DebuggerTarget());
        }

        public static void SetLogLevel(LogLevel level)
        {
            lock (Sync)
            {
                defaultLevel = level;
            }
        }

        public static void SetLogLevel(string name, LogLevel level)
        {
            lock (Sync)
            {
                Levels[name] = level;
            }
        }

        public static void ResetLogLevels()
        {
            lock (Sync)
            {
                Levels.Clear();
                defaultLevel = DefaultLevel;
            }
        }

        public static void Write(string name, LogLevel level, int id, string message)
        {
            ILogTarget[] targets;
            lock (Sync)
            {
                LogLevel loggerLevel;
                // A name with no level set uses the default level current at the time of this
                // call.
                if (!Levels.TryGetValue(name, out loggerLevel))
                {
                    loggerLevel = defaultLevel;
                }
                // A message is dropped when its level compares greater than the logger's level.
                // With the default Fatal, only levels that compare at most Fatal pass.
                if (level > loggerLevel)
                {
                    return;
                }
                // Copying the targets lets them be called without holding the lock. A target added
                // during a write is not seen by that write.
                targets = Targets.ToArray();
            }
            // One timestamp is taken so every target records the same time for a message.
            DateTime now = DateTime.Now;
            foreach (ILogTarget target in targets)
            {
                target.Write(now, name, level, id, message);
            }
        }

        private class DebuggerTarget : ILogTarget
        {
            public void Write(DateTime time, string name, LogLevel level, int id, string message)
            {
                // The level's numeric value is the debugger log level and the logger name is the
                // category. A line looks like "12:03:04.567 Error [Net:5] text".
                Debugger.Log((int)level, name, string.Format("{0:HH:mm:ss.fff} {1} [{2}:{3}] {4}\n", time, level, name, id, message));
            }
        }
    }
}
