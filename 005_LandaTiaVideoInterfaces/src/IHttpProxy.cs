/*
 * A disposable local HTTP proxy that exposes its ListeningPort and takes credentials and cookies.
 */
using System;
using System.Net;

namespace LandaTia.Video.Interfaces
{
    public interface IHttpProxy : IDisposable
    {
        int ListeningPort { get; }

        void SetCredentials(string username, string password);


        void AddCookies(CookieCollection cookies);
    }
}
