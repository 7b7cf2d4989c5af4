/*
 * Reply to a request: body stream, content type and headers; disposable.
 */
using System;
using System.IO;
using System.Net;

namespace LandaTia.WebClient
{
    public interface IWebServiceResponse : IDisposable
    {
        Stream GetResponseStream();
        string ContentType { get; }
        WebHeaderCollection Headers { get; }
    }
}
