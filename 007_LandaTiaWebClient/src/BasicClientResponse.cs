/*
 * Adapts a WebResponse to IWebServiceResponse by forwarding its body stream, content type and
 * headers; disposing the adapter disposes the wrapped response.
 */
using System.IO;
using System.Net;

namespace LandaTia.WebClient
{
  public class BasicClientResponse : IWebServiceResponse
  {
    /// <summary>
    /// Owned by this wrapper from construction on, and Dispose passes straight through to it.
    /// </summary>
    private readonly WebResponse webResponse;

    public BasicClientResponse(WebResponse webResponse)
    {
      this.webResponse = webResponse;
    }

    public Stream GetResponseStream()
    {
      return webResponse.GetResponseStream();
    }

    public string ContentType
    {
      get { return webResponse.ContentType; }
    }

    public void Dispose()
    {
      webResponse.Dispose();
    }

    public WebHeaderCollection Headers
    {
      get { return webResponse.Headers; }
    }
  }
}
