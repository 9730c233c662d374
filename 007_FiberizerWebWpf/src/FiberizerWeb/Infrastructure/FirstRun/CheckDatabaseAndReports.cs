/*
 * A first-run step that makes sure the local ox.sdf database exists and matches this application
 * version. If the database is missing, it copies the bundled one and is done. If it exists but has
 * no marker file for this version, it runs the EF migrate tool, then rebuilds the report
 * templates. In both cases a successful run leaves exactly one *.version marker file, named after
 * the current version.
 */
using System;
using System.Diagnostics;
using System.IO;
using Fiberizer.Dal;
using Serilog;

namespace FiberizerWeb.Infrastructure.FirstRun
{
    internal class CheckDatabaseAndReports : IConfigureStep
    {
        private readonly string _oxSdfPath;
        private readonly string _oxSdfVersionPath;
        private readonly string _fiberizerDesktopPlus;
        private readonly string _rootPath;

        public CheckDatabaseAndReports(string oxSdfPath, string oxSdfVersionPath, string fiberizerDesktopPlus, string rootPath)
        {
            _oxSdfPath = oxSdfPath;
            _oxSdfVersionPath = oxSdfVersionPath;
            _fiberizerDesktopPlus = fiberizerDesktopPlus;
            _rootPath = rootPath;
        }

        public bool ShouldSkip()
        {
            // Up to date means the database exists and carries this version's marker; any other
            // state runs the step.
            return File.Exists(_oxSdfPath) && File.Exists(_oxSdfVersionPath);
        }

        public void Run()
        {
            string currentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            // A freshly copied database is treated as current, so migrations and template refresh
            // are skipped.
            if (!File.Exists(_oxSdfPath))
            {
                File.Copy(Path.Combine(currentDirectory, "Database", "ox.sdf"), _oxSdfPath);

                CreateThisVersionArtifactAndRemoveOthers();
                return;
            }

            // migrate.exe applies pending EF migrations, using this application's assembly and
            // config file to find the connection string.
            Process process = new Process()
            {
                StartInfo =
                {
                    WorkingDirectory = currentDirectory,
                    FileName = Path.Combine(currentDirectory, "migrate.exe"),
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                    Arguments = $"FiberizerWeb.Wpf.exe /startupConfigurationFile=FiberizerWeb.Wpf.exe.config"
                }
            };

            process.Start();
            // The output is drained before WaitForExit so the tool cannot block on a full output
            // pipe.
            while (!process.StandardOutput.EndOfStream)
            {
                Log.Information(process.StandardOutput.ReadLine());
            }
            process.WaitForExit();
            int exitCode = process.ExitCode;
            process.Close();

            // On failure no version marker is written, so the next start will see the step as
            // pending and try again.
            if (exitCode != 0)
            {
                Log.Error("EF migrations failed with exit code {ExitCode}", exitCode);
                return;
            }

            Log.Information("EF migrations finished");
            SamplesCreator.EliminateAllNameCollisionsInReportTemplates(null, null, null);
            SamplesCreator.FillDefaultReportTemplates(_rootPath);
            SamplesCreator.PrepareNaturalSort(null, null, null);
            Log.Information("Report templates refreshed");

            // The marker is written only after the templates are refreshed, so an interrupted run
            // is repeated on the next start.
            CreateThisVersionArtifactAndRemoveOthers();
        }

        private void CreateThisVersionArtifactAndRemoveOthers()
        {
            // Markers from earlier versions are deleted so that only the current version's marker
            // remains.
            foreach (string file in Directory.GetFiles(_fiberizerDesktopPlus, "*.version", SearchOption.TopDirectoryOnly))
            {
                File.Delete(file);
            }

            using (File.Create(_oxSdfVersionPath))
            {
            }
        }
    }
}
