/*
 * Listens on a named pipe on a long-running background task and collects the file paths each
 * client sends, one per line. When a client disconnects, the collected paths go to
 * CommandLineFilesUploader and a new pipe instance waits for the next client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using Caliburn.Micro;
using Fiberizer.Common;

namespace FiberizerWeb.Infrastructure.CommandLine
{
    public class IpcServer
    {
        private const string PipeName = "Brasazo.FiberizerWeb.Wpf";
        private readonly IApplicationLogger _applicationLogger;
        /// <summary>
        /// Holds the loop task, which runs for as long as the process does.
        /// </summary>
        private Task _listeningTask;

        public IpcServer(IApplicationLogger applicationLogger)
        {
            _applicationLogger = applicationLogger;
        }

        public void StartOnBackgroundThread()
        {
            // LongRunning gives the endless, blocking loop its own thread instead of holding a
            // pool thread.
            _listeningTask = Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    // A new list for each connection, so every batch is uploaded separately.
                    List<string> filePaths = new List<string>(1);
                    try
                    {
                        using (NamedPipeServerStream pipeServer = new NamedPipeServerStream(PipeName))
                        using (StreamReader sr = new StreamReader(pipeServer))
                        {
                            _applicationLogger.Information("Listening on the named pipe {@pipeName}", PipeName);
                            // Blocks until a client such as IpcClient connects.
                            pipeServer.WaitForConnection();
                            while (pipeServer.IsConnected)
                            {
                                string path = sr.ReadLine();
                                _applicationLogger.Information("-> {@s}", path);

                                // At disconnect ReadLine returns null, and blank lines can also
                                // arrive; both are skipped here.
                                if (!String.IsNullOrEmpty(path))
                                    filePaths.Add(path);
                            }
                        }

                        // The upload is started only after the pipe is disposed, so the next loop
                        // can create a new pipe at once.
                        if (filePaths.Count > 0)
                            IoC.Get<CommandLineFilesUploader>().UploadNewFiles(filePaths);
                    }
                    catch (IOException e)
                    {
                        // Errors are logged and the loop goes on, so one broken client does not
                        // stop the listener.
                        _applicationLogger.Error(e, "Named pipe connection is broken");
                    }
                    catch (Exception e)
                    {
                        _applicationLogger.Error(e, "Unexpected named pipe exception");
                    }
                }
            }, TaskCreationOptions.LongRunning);
        }
    }
}
