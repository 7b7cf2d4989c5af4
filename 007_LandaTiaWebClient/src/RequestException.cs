/*
 * Exception for failed web requests carrying the WebExceptionStatus, the HTTP status when known,
 * and optional response text; CloudDeviceRequest reads HttpStatusCode to spot a 401.
 */
using System;
using System.Net;

namespace LandaTia.WebClient
{
    public class RequestException : Exception
    {
        /// <summary>
        /// Status and HttpStatusCode are filled only when e is a WebException; otherwise Status
        /// keeps its default and HttpStatusCode stays null. Response is kept only for a
        /// WebException with non-empty text.
        /// </summary>
        public RequestException(Exception e, string response = "")
            : base(e.Message, e)
        {
            var exception = e as WebException;
            if (exception != null)
            {
                Status = exception.Status;
                HttpStatusCode = InternalUtils.GetExceptionStatus(exception);
                if(!String.IsNullOrEmpty(response))
                    Response = response;
            }
        }

        public RequestException(WebExceptionStatus status)
        {
            Status = status;
        }

        /// <summary>
        /// Constructors given an HTTP code mark Status as ProtocolError.
        /// </summary>
        public RequestException(HttpStatusCode code)
        {
            Status = WebExceptionStatus.ProtocolError;
            HttpStatusCode = code;
        }

        public RequestException(HttpStatusCode code, string response)
        {
            Status = WebExceptionStatus.ProtocolError;
            HttpStatusCode = code;
            Response = response;
        }

        public WebExceptionStatus Status { get; private set; }
        public HttpStatusCode? HttpStatusCode { get; private set; }
        public string Response { get; private set; }
    }
}
