using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Fiberizer.Tests.Cloud
{
    // The stand-in cloud server (stubs/FiberizerCloud, built beside the tests) started as its own process at a free port of
    // 127.0.0.1 for the users given (none: its own user@example.com:password); disposing it ends its input and so the server.
    public sealed class CloudStandIn : IDisposable
    {
        private readonly Process _server;

        public CloudStandIn(string users = "")
        {
            // Port 0 makes the system pick a free port. It is stopped at once so the server can
            // bind it.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            Site = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            // Run under mono from the tests' output folder, where FiberizerCloud.exe is built. The
            // users string becomes its last argument.
            _server = Process.Start(new ProcessStartInfo("mono", $"FiberizerCloud.exe {Site} {users}")
            {
                WorkingDirectory = Path.GetDirectoryName(typeof(CloudStandIn).Assembly.Location),
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            // Blocks until the server's first line. The constructor returns only once the server
            // has announced itself, and any other first line fails the test.
            Assert.StartsWith("Fiberizer cloud stand-in at", _server.StandardOutput.ReadLine());
        }

        // The site's address, ending with '/'.
        public string Site { get; }

        public void Dispose()
        {
            // Closing its input is the server's signal to end.
            _server.StandardInput.Close();
            // Five seconds to exit, then killed.
            if (!_server.WaitForExit(5000))
                _server.Kill();
        }
    }
}
