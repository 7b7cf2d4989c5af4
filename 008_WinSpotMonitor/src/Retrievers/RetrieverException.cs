/*
 * Exception that carries a RetrieverExceptionType along with its message and inner exception, so a
 * handler can branch on the kind of failure. The type is fixed in the constructor and is read only
 * through ExceptionType.
 */
using System;

namespace WinSpotMonitor.Retrievers
{
    public class RetrieverException : Exception
    {
        #region Constructors

        public RetrieverException(string message, Exception exception, RetrieverExceptionType exceptionType)
            : base(message, exception)
        {
            this.exceptionType = exceptionType;
        }

        #endregion

        #region Member Variables

        private readonly RetrieverExceptionType exceptionType;

        #endregion

        #region Properties

        public RetrieverExceptionType ExceptionType { get { return exceptionType; } }

        #endregion
    }
}
