/*
 * Decides which installation directory the UI offers and whether the user may change it. A saved
 * installation.txt under Bundle.SecretInstallersFolder wins and locks the directory. If none
 * exists and the registry shows none of the known bundles, a default folder under Program Files
 * (x86) is offered as editable. Otherwise the parent of a package's registered InstallLocation is
 * used and locked, falling back to the editable default when none is found.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using InstallerUI.Infrastructure.Abstract;
using Newtonsoft.Json;

namespace InstallerUI.Infrastructure.Helpers
{
    [Export]
    public class InstallationDirectoryCalculator
    {
        private readonly ILogger _logger;

        private readonly IRegistrySearch _registrySearch;

        private readonly Bundle _bundle;

        [ImportingConstructor]
        public InstallationDirectoryCalculator(ILogger logger, IRegistrySearch registrySearch, Bundle bundle)
        {
            this._logger = logger;
            this._registrySearch = registrySearch;
            this._bundle = bundle;
        }

        /// <summary>
        /// IsReadOnly marks a directory taken from an existing install, which the user should not
        /// change.
        /// </summary>
        public struct InstallationDirectoryInfo
        {
            public string InstallationDirectory { get; set; }
            public bool IsReadOnly { get; set; }
        }

        public InstallationDirectoryInfo GetInstallationDirectoryInfo()
        {
            this._logger.Log("GetInstallationDirectoryInfo");

            if (Directory.Exists(Bundle.SecretInstallersFolder))
            {
                // Returns on the first installation.txt found in any subfolder. With several
                // bundle types saved, enumeration order decides which one is used.
                foreach (var installationFile in Directory.EnumerateFiles(Bundle.SecretInstallersFolder, "installation.txt", SearchOption.AllDirectories))
                {
                    var info = JsonConvert.DeserializeObject<InstallationArtifactsOnDisk.InstallationInfo>(File.ReadAllText(installationFile));
                    return new InstallationDirectoryInfo
                    {
                        InstallationDirectory = info.InstallationDirectory,
                        IsReadOnly = true,
                    };
                }
            }

            // Looks up DisplayName for every known bundle upgrade code. An empty result means no
            // related bundle is registered, so the default is offered.
            if (this._registrySearch.FindBundlesFromSet(Bundle.BundleTypeToUpgradeCode.Values.ToArray(), "DisplayName").Count == 0)
            {
                return new InstallationDirectoryInfo
                {
                    InstallationDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "BrasaTor"),
                    IsReadOnly = false,
                };
            }

            var dir = this.GetInstallationDirectoryFromPackages();
            // IsReadOnly follows whether dir was found, e.g. an empty dir gives the default path
            // with IsReadOnly false.
            return new InstallationDirectoryInfo
            {
                InstallationDirectory = !string.IsNullOrEmpty(dir) ? dir : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "BrasaTor"),
                IsReadOnly = !string.IsNullOrEmpty(dir),
            };
        }

        /// <summary>
        /// Tries each bundle package's registered InstallLocation in turn and returns the parent
        /// directory of the first one that yields a value. Only then does it query all known
        /// package names together; the caller handles an empty result.
        /// </summary>
        private string GetInstallationDirectoryFromPackages()
        {
            foreach (var p in this._bundle.Packages.Values)
            {
                var v = this._registrySearch.GetParameterValueForPackage(p.ProductCode, p.DisplayName, "InstallLocation");
                var s = Utils.GetParentDirectory(v);
                if (!string.IsNullOrEmpty(s))
                {
                    return s;
                }
            }

            return Utils.GetParentDirectory(this._registrySearch.GetParameterValueForPackages(Bundle.AllPossiblePackageNames, "InstallLocation"));
        }
    }
}
