using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using LandaTia.Core;
using Xunit;

namespace SpotMonitor.Tests
{
    /// <summary>
    /// Starts the stand-in cloud/DVR server (stubs/CloudDvrServer) on a free port of 127.0.0.1.
    /// </summary>
    public class StandInServer : IDisposable
    {
        private readonly Process process;

        public StandInServer()
        {
            // What App.Main does before any request.
            ServicePointManager.DefaultConnectionLimit = 512;

            Port = FreePort();

            string exe = Path.Combine(BuiltPart.Folder("stubs/CloudDvrServer"), "CloudDvrServer.exe");
            process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + Port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            Assert.StartsWith("listening", process.StandardOutput.ReadLine());
            Url = new Uri("http://127.0.0.1:" + Port + "/");
        }

        public int Port { get; private set; }

        /// <summary>
        /// A port of 127.0.0.1 that nothing listens on.
        /// </summary>
        public static int FreePort()
        {
            // Port 0 lets the system choose an unused port, which is read back and released before
            // the server is told to take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public Uri Url { get; private set; }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>
    /// Through ICollectionFixture every test class in this collection shares the one server,
    /// created before its first test and disposed after its last.
    /// </summary>
    [CollectionDefinition("stand-in server")]
    public class StandInServerCollection : ICollectionFixture<StandInServer>
    {
    }
}
