/*
 * Handles the bootstrapper's files-in-use event. The raw list the engine reports is parsed into
 * display lines and process ids, both are logged, and the user is asked what to do through a
 * synchronous dialog. A Retry answer becomes Ok when none of the parsed processes is still alive,
 * so the engine goes on instead of asking again. Any other answer is returned unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text.RegularExpressions;
using InstallerUI.Infrastructure.Abstract;
using Languages;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUI.Infrastructure.Helpers
{
    [Export]
    public class FilesInUseResolver
    {
        private readonly Bundle _bundle;

        private readonly ILogger _logger;

        private readonly IUiInteractionService _interactionService;

        private readonly IProcessRunner _processRunner;

        [ImportingConstructor]
        public FilesInUseResolver(Bundle bundle, ILogger logger, IUiInteractionService interactionService, IProcessRunner processRunner)
        {
            this._bundle = bundle;
            this._logger = logger;
            this._interactionService = interactionService;
            this._processRunner = processRunner;
        }

        public Result ExecuteFilesInUse(ExecuteFilesInUseEventArgs e)
        {
            ParseBlockingFiles(e.Files, out var filesInUse, out var processIds);

            this._logger.Log(filesInUse);
            this._logger.Log(processIds);

            // The caption is always the uninstalling text plus the package's display name,
            // whatever operation is running.
            var userDecision = this._interactionService.ShowFilesInUseSync(filesInUse, $"{Strings.IDS_Uninstalling_short} {this._bundle[e.PackageId].DisplayName}");

            this._logger.Log($"_interactionService.ShowFilesInUseSync returns {userDecision}");

            if (userDecision == Result.Retry)
            {
                // Any() over an empty list is false, so when no ids were parsed, Retry always
                // becomes Ok.
                if (!processIds.Any(id => this._processRunner.IsAliveProcess(id)))
                {
                    return Result.Ok;
                }

                return Result.Retry;
            }

            return userDecision;
        }

        /// <summary>
        /// Detects which layout the engine's list uses from its first two non-empty lines, then
        /// fills both outputs. Both start empty, and fewer than two non-empty lines leaves them
        /// empty. Each loop steps in pairs while i + 1 &lt; Count, so a trailing unpaired line is
        /// dropped.
        /// </summary>
        private static void ParseBlockingFiles(IList<string> rawLines, out List<string> formattedFiles, out List<int> processIds)
        {
            var lines = rawLines.Where(l => !string.IsNullOrEmpty(l)).ToList();
            formattedFiles = new List<string>(1);
            processIds = new List<int>(1);
            if (lines.Count < 2)
            {
                return;
            }

            var firstLine = lines[0];
            var secondLine = lines[1];
            // This is the layout where each second line extends the first, e.g. 'C:\a.exe'
            // followed by 'C:\a.exe (Process Id: 42)'. Pairs whose second line does not start with
            // the first are skipped.
            if (secondLine.StartsWith(firstLine))
            {
                //[File0, Service0, File1, Service1, .....]
                for (var i = 0; i + 1 < lines.Count; i += 2)
                {
                    if (lines[i + 1].StartsWith(lines[i]))
                    {
                        // Only the extended line is shown. The id comes from its '(Process Id: n)'
                        // text, and a line without that text adds no id.
                        var m = Regex.Match(lines[i + 1], @".*\(Process Id: (\d*)\)", RegexOptions.CultureInvariant);
                        if (m.Success)
                        {
                            processIds.Add(int.Parse(m.Groups[1].Value));
                        }

                        formattedFiles.Add(lines[i + 1]);
                    }
                }

                return;
            }

            // A numeric first line means pairs of id then name, e.g. '42', 'svc' gives 'svc
            // (Process Id: 42)'.
            if (int.TryParse(firstLine, out _))
            {
                //[ProcessId0, Service0, ProcessId1, Service1 ....]
                for (var i = 0; i + 1 < lines.Count; i += 2)
                {
                    if (int.TryParse(lines[i], out var id))
                    {
                        processIds.Add(id);
                        formattedFiles.Add($"{lines[i + 1]} (Process Id: {id})");
                    }
                }

                return;
            }

            // A numeric second line means pairs of name then id, which produce the same display
            // form. If neither line is numeric, the filtered lines are shown as they are, with no
            // ids.
            if (int.TryParse(secondLine, out _))
            {
                //[Service0, ProcessId0, Service1, ProcessId1 ....]
                for (var i = 0; i + 1 < lines.Count; i += 2)
                {
                    if (int.TryParse(lines[i + 1], out var id))
                    {
                        processIds.Add(id);
                        formattedFiles.Add($"{lines[i]} (Process Id: {id})");
                    }
                }

                return;
            }

            //Service0, File0, Service1, File1
            formattedFiles = lines;
        }
    }
}
