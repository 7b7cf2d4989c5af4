/*
 * Creates an IHttpProxy for a given base URL.
 */
using System;

namespace LandaTia.Video.Interfaces
{
    public interface IHttpProxyFactory
    {
        IHttpProxy CreateProxy(Uri baseUrl);
    }
}
