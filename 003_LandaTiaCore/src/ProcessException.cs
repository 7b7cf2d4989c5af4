/*
 * Exception for a process that ended unsuccessfully; it keeps the exit code and puts it in the
 * message.
 */
using System;

namespace LandaTia.Core
{

    public class ProcessException : Exception
    {
        private readonly int exitCode;

        public ProcessException(int exitCode) : base(string.Format("Process failed with exit code {0}", exitCode))
        {
            this.exitCode = exitCode;
        }

        public int ExitCode
        {
            get { return exitCode; }
        }
    }
}
