using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Threading;
using SafeNativeService;

namespace Fiberizer.Tests.Native
{
    // SafeNativeService.Host.exe in its own process, reached like 007's NativeFeaturesOutOfProc does.
    public sealed class SafeNativeServiceHostFixture : IDisposable
    {
        private readonly Process _host;
        private readonly ChannelFactory<ISafeNativeService> _factory;
        private readonly ISafeNativeService _service;

        public SafeNativeServiceHostFixture()
        {
            var address = $"net.pipe://localhost/fiberizer-tests-{Guid.NewGuid():N}/SafeNativeService";
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SafeNativeService.Host.exe");
            _host = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {address}")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true, CreateNoWindow = true
            });
            var sawAddress = false;
            for (string line; (line = _host.StandardOutput.ReadLine()) != null;)
            {
                sawAddress |= line.Contains("Address: " + address);
                if (sawAddress && line.Contains("Press <Enter> to stop the service.")) break;
            }
            if (!sawAddress) throw new InvalidOperationException("SafeNativeService.Host did not start");

            _factory = new ChannelFactory<ISafeNativeService>(new NetNamedPipeBinding
            {
                TransferMode = TransferMode.Streamed,
                MaxBufferSize = 12000000,
                MaxReceivedMessageSize = 12000000L,
                ReaderQuotas = { MaxStringContentLength = int.MaxValue - 1, MaxArrayLength = int.MaxValue - 1 }
            }, new EndpointAddress(address));
            _service = _factory.CreateChannel();
        }

        // Mono's named-pipe listener resets a connection that comes while it closes the previous one (before the
        // request is sent): such a call is tried again.
        public T Call<T>(Func<ISafeNativeService, T> call)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    return call(_service);
                }
                catch (IOException) when (attempt < 5)
                {
                    Thread.Sleep(200);
                }
            }
        }

        public void Dispose()
        {
            ((IClientChannel)_service).Abort();
            _factory.Abort();
            _host.StandardInput.WriteLine();
            if (!_host.WaitForExit(5000)) _host.Kill();
            _host.Dispose();
        }
    }
}
