/*
 * Receives log entries with a time, source name, level, numeric id and message.
 */
using System;

namespace LandaTia.Video.Interfaces
{
    public enum LogLevel
    {
        /// <summary>
        /// Levels start at 1 and grow less severe up to Spam at 7.
        /// </summary>
        Fatal = 1,
        Error,
        Warning,
        Notice,
        Info,
        Debug,
        Spam
    }

    public interface ILogTarget
    {
        void Write(DateTime time, string name, LogLevel level, int id, string message);
    }
}
