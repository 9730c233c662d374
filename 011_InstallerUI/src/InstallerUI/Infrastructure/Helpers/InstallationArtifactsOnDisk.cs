/*
 * Keeps a copy of the setup executable and a JSON record of the install for each bundle type under
 * Bundle.SecretInstallersFolder, and deletes that folder on request. SaveOrUpdate creates the
 * folders and copies the setup file only when the stored record is missing or has another version.
 * It then rewrites installation.txt with the version, the installation directory and the requested
 * state of each package. Remove deletes the same folder through a hidden cmd.exe that waits a few
 * seconds first. InstallationInfo is the shape written to and read back from installation.txt.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using InstallerUI.Infrastructure.Abstract;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUI.Infrastructure.Helpers
{
    [Export]
    public class InstallationArtifactsOnDisk
    {
        private readonly ILogger _logger;

        private readonly Engine _engine;

        private readonly Bundle _bundle;

        [ImportingConstructor]
        public InstallationArtifactsOnDisk(ILogger logger, Engine engine, Bundle bundle)
        {
            this._logger = logger;
            this._engine = engine;
            this._bundle = bundle;
        }

        public void SaveOrUpdate(string installationDirectory, Dictionary<string, RequestState> proposedPackageStates)
        {
            this._logger.Log($"{nameof(InstallationArtifactsOnDisk)}.{nameof(SaveOrUpdate)}()");

            string targetFolder;
            try
            {
                if (!Directory.Exists(Bundle.SecretInstallersFolder))
                {
                    GrantAllUsersAccess.CreateDirectory(Bundle.SecretInstallersFolder);
                }

                // The subfolder is named after the bundle type mapped from this bundle's upgrade
                // code, and Remove builds the same path.
                targetFolder = Path.Combine(Bundle.SecretInstallersFolder, Bundle.UpgradeCodeToBundleType[this._bundle.UpgradeCode].ToString());
                if (!Directory.Exists(targetFolder))
                {
                    GrantAllUsersAccess.CreateDirectory(targetFolder);
                }

                // This check must run before installation.txt is rewritten, because it reads the
                // old record's version.
                if (this.ShouldCopySetupExe(targetFolder))
                {
                    // Copies the file the bundle was launched from, as given by the
                    // WixBundleOriginalSource engine variable.
                    GrantAllUsersAccess.FileCopy(this._engine.StringVariables["WixBundleOriginalSource"], Path.Combine(targetFolder, "setup.exe"));
                }

                // Packages is an inner join, so only bundle packages that have an entry in
                // proposedPackageStates are recorded, e.g. three packages with two proposed states
                // yield two entries.
                var info = new InstallationInfo
                {
                    Version = this._engine.StringVariables["WixBundleVersion"],
                    InstallationDirectory = installationDirectory,
                    Packages = this._bundle.Packages.Values.Join(proposedPackageStates, p => p.Id, p => p.Key,
                                (p1, p2) => new InstallationInfo.PackageInfo
                                {
                                    Id = p1.Id,
                                    State = p2.Value,
                                    Version = p1.Version
                                }).ToArray()
                };
                GrantAllUsersAccess.WriteAllText(Path.Combine(targetFolder, "installation.txt"), Utils.ToJson(info));
            }
            catch (Exception ex)
            {
                // Logs the details and rethrows, so the caller still sees the failure and the
                // final 'Placed artifacts' line is not logged.
                this._logger.Log("Exception!!!");
                this._logger.Log($"ex.Message: {ex.Message}");
                this._logger.Log($"ex.InnerException?.Message: {ex.InnerException?.Message}");
                this._logger.Log($"ex.StackTrace: {ex.StackTrace}");
                throw;
            }

            this._logger.Log($"Placed artifacts into {targetFolder}");
        }

        /// <summary>
        /// Returns false only when both setup.exe and installation.txt exist and the recorded
        /// Version equals the running bundle's WixBundleVersion. Every other case leads to a copy.
        /// </summary>
        private bool ShouldCopySetupExe(string targetFolder)
        {
            var installationInfoFilePath = Path.Combine(targetFolder, "installation.txt");
            if (File.Exists(Path.Combine(targetFolder, "setup.exe")) && File.Exists(installationInfoFilePath))
            {
                var info = JsonConvert.DeserializeObject<InstallationInfo>(File.ReadAllText(installationInfoFilePath));
                if (info.Version == this._engine.StringVariables["WixBundleVersion"])
                {
                    return false;
                }
            }

            return true;
        }

        public void Remove()
        {
            this._logger.Log($"{nameof(InstallationArtifactsOnDisk)}.{nameof(Remove)}()");

            var targetFolder = Path.Combine(Bundle.SecretInstallersFolder, Bundle.UpgradeCodeToBundleType[this._bundle.UpgradeCode].ToString());
            var deleyInSeconds = 3;
            this._logger.Log($"Should remove folder \"{targetFolder}\" after {deleyInSeconds}s");
            // cmd /C runs choice, which waits deleyInSeconds and answers Y by itself. Then rmdir
            // /s /q quietly deletes the whole folder tree.
            var arguments = $@"/C choice /C Y /N /D Y /T {deleyInSeconds} & rmdir /s /q ""{targetFolder}""";
            // The process is not awaited, so Remove returns before the folder is gone.
            Process.Start(new ProcessStartInfo { Arguments = arguments, WindowStyle = ProcessWindowStyle.Hidden, CreateNoWindow = true, FileName = "cmd.exe" });
        }

        /// <summary>
        /// Written with Utils.ToJson and read back with JsonConvert here and in
        /// InstallationDirectoryCalculator.
        /// </summary>
        public class InstallationInfo
        {
            public string Version { get; set; }
            public string InstallationDirectory { get; set; }
            public PackageInfo[] Packages { get; set; }

            public class PackageInfo
            {
                public string Id { get; set; }
                public string Version { get; set; }
                public RequestState State { get; set; }
            }
        }
    }
}
