/*
 * Exception that wraps an inner error or message and, through one constructor, records a failure
 * status.
 */
using System;

namespace LandaTia.WebClient
{

    public class MfaLoginException : Exception
    {
        public MfaLoginException(Exception e) : base(e.Message, e)
        {

        }

        public MfaLoginException(string message)
            : base(message)
        {
        }

        public MfaLoginException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// A null inner exception is accepted here, leaving the message null so the base class
        /// supplies its default text.
        /// </summary>
        public MfaLoginException(Exception e, MfaLoginExceptionStatus status)
            : base(e != null ? e.Message : null, e)
        {
            Status = status;
        }

        /// <summary>
        /// Only the status-taking constructor sets this; the others leave its default value.
        /// </summary>
        public MfaLoginExceptionStatus Status { get; private set; }
    }


}
