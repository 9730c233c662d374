/*
 * Runs an external program without a window and with redirected output, passing each standard
 * output line, then any error text, then the exit code to the injected logger. FileName and
 * Arguments must be set before Run. It also checks whether a process id still exists. NonShared
 * gives each import its own instance, so these settings aren't shared.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using InstallerUI.Infrastructure.Abstract;

namespace InstallerUI.Infrastructure.Helpers
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IProcessRunner))]
    public class ProcessRunner : IProcessRunner
    {
        private readonly ILogger _logger;

        public string FileName { get; set; }

        public string Arguments { get; set; }

        [ImportingConstructor]
        public ProcessRunner(ILogger logger)
        {
            _logger = logger;
        }

        public void Run()
        {
            var process = new Process
            {
                StartInfo =
                {
                    FileName = FileName,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    Arguments = Arguments,
                }
            };

            process.Start();
            // Reading stderr asynchronously while stdout is read here keeps either pipe from
            // filling up and stalling the child.
            var errTask = process.StandardError.ReadToEndAsync();

            while (!process.StandardOutput.EndOfStream)
            {
                _logger.Log(process.StandardOutput.ReadLine());
            }

            var err = errTask.Result;
            if (!string.IsNullOrEmpty(err))
            {
                _logger.Log(err);
            }

            process.WaitForExit();
            _logger.Log($"Exit code is {process.ExitCode}");
            process.Close();
        }

        public bool IsAliveProcess(int processId)
        {
            try
            {
                // Throws when no process has this id; the catch logs it and returns false.
                Process.GetProcessById(processId);
                _logger.Log($"Process {processId} is still alive. Retry is reasonable.");
                return true;
            }
            catch (Exception e)
            {
                _logger.Log(e);
            }
            return false;
        }
    }
}
