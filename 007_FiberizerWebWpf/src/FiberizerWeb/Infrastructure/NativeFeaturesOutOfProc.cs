/*
 * Runs native analysis in a separate host process and calls it through a WCF channel over a named
 * pipe. Each public feature method logs its input and forwards the call through SafelyInvoke. The
 * first call, or any call after a failure, starts the host if none is running, waits for its
 * startup output, and builds a fresh channel. A failed call logs the error, tears down both the
 * channel and the process, and rethrows, so the next call starts from scratch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using Fiberizer.Common;
using FiberizerShared;
using FiberizerShared.Abstract;
using FiberizerShared.ReportGenerator;
using SafeNativeService;

namespace FiberizerWeb.Infrastructure
{
  public class NativeFeaturesOutOfProc : INativeFeatures, IDisposable
  {
    private readonly IApplicationLogger _applicationLogger;
    const string HostProcessExecutable = "SafeNativeService.Host.exe";
    const string ServiceEndpointAddress = "net.pipe://localhost/fiberizer-desktop-plus/SafeNativeService";
    private Process _hostProcess;
    private ISafeNativeService _serviceProxy;
    private object _locker = new object();

    public NativeFeaturesOutOfProc(IApplicationLogger applicationLogger)
    {
      _applicationLogger = applicationLogger;
    }

    Process StartHostProcess()
    {
      _applicationLogger.Information("Starting process " + HostProcessExecutable);
      // Under Mono the host runs as "mono", with the quoted full path of the executable followed
      // by the endpoint address as arguments; otherwise the executable gets only the address.
      var hostProcess = new Process()
      {
        StartInfo =
        {
          FileName = Type.GetType("Mono.Runtime") == null ? HostProcessExecutable : "mono",
          UseShellExecute = false,
          RedirectStandardOutput = true,
          RedirectStandardError = true,
          RedirectStandardInput = true,
          CreateNoWindow = true,
          Arguments = (Type.GetType("Mono.Runtime") == null ? "" : "\"" + System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, HostProcessExecutable) + "\" ") + ServiceEndpointAddress
        }
      };
      hostProcess.Start();

      // The host counts as ready only when a line containing the address is followed by a line
      // containing the stop prompt. If the process exits first, the loop ends and the exited
      // process is returned.
      var isAddressStatus = false;
      var addressMask = "Address: " + ServiceEndpointAddress;
      while (!hostProcess.HasExited)
      {
        var line = hostProcess.StandardOutput.ReadLine();
        _applicationLogger.Information(line);
        if (line != null && line.Contains(addressMask))
        {
          isAddressStatus = true;
        }
        else if (isAddressStatus && line != null && line.Contains("Press <Enter> to stop the service."))
        {
          break;
        }
      }
      return hostProcess;
    }

    void Initialize()
    {
      // A host that is still running is reused; only a missing or exited host is started again.
      if (_hostProcess == null || _hostProcess.HasExited)
      {
        _hostProcess = StartHostProcess();
      }

      var serviceAddress = new EndpointAddress(ServiceEndpointAddress);
      // Streamed transfer with 12,000,000-byte buffer and message limits caps each payload. The
      // reader quotas just below Int32.MaxValue let large strings and arrays through, and the
      // open, close and send timeouts are each 30 seconds.
      var factory = new ChannelFactory<ISafeNativeService>(new NetNamedPipeBinding
      {
        TransferMode = TransferMode.Streamed,
        MaxBufferSize = 12000000,
        MaxReceivedMessageSize = 12000000L,
        ReaderQuotas = {MaxStringContentLength = Int32.MaxValue - 1, MaxArrayLength = Int32.MaxValue - 1},
        OpenTimeout = TimeSpan.FromSeconds(30),
        CloseTimeout = TimeSpan.FromSeconds(30),
        SendTimeout = TimeSpan.FromSeconds(30)
      }, serviceAddress);

      // The proxy is also an IClientChannel, which is how its 30-second per-operation timeout is
      // set.
      _serviceProxy = factory.CreateChannel();
      ((IClientChannel) _serviceProxy).OperationTimeout = TimeSpan.FromSeconds(30);
    }

    public void Dispose()
    {
      // The fields are cleared first so that SafelyInvoke sees a missing proxy and reinitializes.
      // The empty line on standard input answers the host's stop prompt, and the host is killed if
      // it has not exited within 500 ms.
      var process = _hostProcess;
      var proxy = _serviceProxy as IClientChannel;
      _serviceProxy = null;
      _hostProcess = null;
      proxy?.Close();
      if (process != null)
      {
        process.StandardInput.WriteLine("");
        process.StandardInput.Flush();
        if (!process.WaitForExit(500))
          process.Kill();
        process.Close();
      }
    }

    private T SafelyInvoke<T>(Func<ISafeNativeService, T> serviceCall)
    {
      try
      {
        // The lock covers only the check and the initialization; the service call itself runs
        // outside it.
        lock (_locker)
        {
          if (_serviceProxy == null || _hostProcess == null || _hostProcess.HasExited)
          {
            Initialize();
          }
        }

        // The filter lets attempts 1 to 9 retry, so a tenth reset propagates to the outer catch.
        for (var attempt = 1; ; attempt++)
        {
          try
          {
            return serviceCall(_serviceProxy);
          }
          // Mono's named pipe listener takes each call on a socket that it closes after the reply and then opens anew:
          // a call that connects meanwhile is reset before its request is sent, and is made again on the new socket.
          catch (System.IO.IOException e) when (Type.GetType("Mono.Runtime") != null && attempt < 10 &&
            (e.InnerException as System.Net.Sockets.SocketException)?.SocketErrorCode == System.Net.Sockets.SocketError.ConnectionReset)
          {
          }
        }
      }
      catch (Exception e)
      {
        // This catches both startup failures and call failures.
        _applicationLogger.Error(e, "NativeFeaturesOutOfProc.SafelyInvoke() failed with exception");
        Dispose();
        throw;
      }
    }

    public byte[] Analyze(byte[] data, AnalyzeSettings settings)
    {
      // When data is null, the length renders as empty text in the message.
      _applicationLogger.Information("Start analysing " + data?.Length + " bytes with {@settings}", settings);
      return SafelyInvoke(srv => srv.Analyze(data, settings));
    }

    public string ChangeLinkMapSpan(string json, ChangedLinkMapSpanParameters parameters)
    {
      _applicationLogger.Information("Start applying LinkMap span parameters");
      return SafelyInvoke(srv => srv.ChangeLinkMapSpan(json, parameters));
    }

    public byte[] Filter(byte[] data)
    {
      _applicationLogger.Information($"Start filtering {data?.Length} bytes");
      return SafelyInvoke(srv => srv.Filter(data));
    }

    public PdfOutput GetPdfEmbeddedSorsAndPdfWithoutAttachments(byte[] data)
    {
      return SafelyInvoke(srv => srv.GetPdfEmbeddedSorsAndPdfWithoutAttachments(data));
    }

    public string BuildLinkMap(List<SorTraceInfo> traces, double macrobendThreshold)
    {
      // Each trace is logged as its name, direction and byte count rather than its raw data.
      _applicationLogger.Information("Generating LinkMap from {@traces} with {@macrobendThreshold}",
        traces.Select(t => new { t.Name, t.Direction, Data = $"{t.Data?.Length} bytes" }), macrobendThreshold);
      return SafelyInvoke(srv => srv.BuildLinkMap(traces, macrobendThreshold));
    }

    public SorCalculateData SorCalculate(byte[] data)
    {
      _applicationLogger.Information("Sor calculate " + data?.Length + " bytes");
      return SafelyInvoke(srv => srv.SorCalculate(data));
    }
  }
}
