/*
 * Sends file paths to an already running instance over the named pipe that IpcServer listens on,
 * writing one path per line. Connection failures and broken pipes are logged rather than thrown.
 */
using System;
using System.IO;
using System.IO.Pipes;
using Fiberizer.Common;

namespace FiberizerWeb.Infrastructure.CommandLine
{
    public class IpcClient
    {
        private const string PipeName = "Brasazo.FiberizerWeb.Wpf";
        private readonly IApplicationLogger _applicationLogger;

        public IpcClient(IApplicationLogger applicationLogger)
        {
            _applicationLogger = applicationLogger;
        }

        public void SendFiles(string[] filePaths)
        {
            try
            {
                using NamedPipeClientStream pipeClient = new NamedPipeClientStream(PipeName);
                using StreamWriter sw = new StreamWriter(pipeClient);
                _applicationLogger.Information("Writing to the named pipe {@pipeName}", PipeName);
                // Waits up to 2000 ms for a listener; if none appears, a TimeoutException is
                // thrown and caught below.
                pipeClient.Connect(2000);
                foreach (string filePath in filePaths)
                {
                    // Disposing the writer and the pipe at the end of the block flushes the lines
                    // and disconnects, which tells the server the list is complete.
                    sw.WriteLine(filePath);
                }
            }
            catch (TimeoutException e)
            {
                _applicationLogger.Error(e, "Could not connect to the named pipe");
            }
            catch (IOException e)
            {
                _applicationLogger.Error(e, "Named pipe connection is broken");
            }
            catch (Exception e)
            {
                _applicationLogger.Error(e, "Unexpected named pipe exception");
            }
        }
    }
}
