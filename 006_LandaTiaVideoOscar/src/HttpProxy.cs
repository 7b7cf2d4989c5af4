/*
 * Holds one proxy's listening port, context and the client, server and reverse-proxy parts it
 * owns, and tears them down on disposal. Port bounds and the next port to hand out are static, so
 * all instances share them.
 */
namespace LandaTia.Video.Oscar {
    using System;
    using System.Runtime.ExceptionServices;
    using LandaTia.Video.Interfaces;
    
    public partial class HttpProxy : IHttpProxy {
        private System.Uri baseUrl;
        
        private OscarContext context;
        
        private int port;
        
        private readonly ProxyClient client;
        
        private readonly ProxyServer server;
        
        private readonly ReverseProxyListener reverseProxy;
        
        private bool haveCookieStore = false;
        
        private static int MinPort;
        
        private static int MaxPort;
        
        /// <summary>
        /// Starts at MinPort, set by the static constructor.
        /// </summary>
        private static int nextPort;
        
        public virtual int ListeningPort {
            get {
                return port;
            }
        }

        private void DisposeWebClient() {
            this.ReleaseResources();
        }
        
        [HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose(bool disposing) {
            // Each step sits in a finally so a throw from one disposal still lets the reverse
            // proxy, then the server, then the client be disposed.
            if (disposing) {
                try {
                    this.ReleaseResources();
                } finally {
                    try {
                        reverseProxy.Dispose();
                    } finally {
                        try {
                            server.Dispose();
                        } finally {
                            client.Dispose();
                        }
                    }
                }
            } else {
                // With false, only ReleaseResources runs and the owned objects are left alone.
                this.ReleaseResources();
            }
        }

        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Shared range is 45000 to 45500.
        /// </summary>
        static HttpProxy() {
            MaxPort = 45500;
            MinPort = 45000;
            nextPort = MinPort;
        }
    }
}
