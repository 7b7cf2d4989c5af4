/*
 * One request: set ContentType and headers first, optionally write a body through
 * GetRequestStreamAsync and close it, then await GetResponseAsync.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace LandaTia.WebClient
{
    public interface IWebServiceRequest
    {
        string ContentType { get; set; }
        Task<Stream> GetRequestStreamAsync(CancellationToken cancelToken);
        Task<IWebServiceResponse> GetResponseAsync(CancellationToken cancelToken);
        Task<IWebServiceResponse> GetLoginResponseAsync(CancellationToken cancelToken);

        void AddHeader(string headerName, string headerValue);
    }
}
