/*
 * Callback type that receives a request together with its response.
 */
namespace LandaTia.WebClient
{
    public delegate void NotifyResponseReceived(IWebServiceRequest request, IWebServiceResponse response);
}
