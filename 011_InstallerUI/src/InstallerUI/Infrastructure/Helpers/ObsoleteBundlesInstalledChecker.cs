/*
 * Detects older installer bundles that are still registered on the machine and stops the installer
 * when it finds them. A bundle counts as up to date when an installation.txt file sits in a folder
 * named after it under Bundle.SecretInstallersFolder. Every entry of
 * Bundle.BundleTypeToUpgradeCode without such a folder is looked up by upgrade code in the
 * registry uninstall entries. Run turns any hits into a notice, quits the engine with exit code
 * 1603 and closes the UI. IsDeprecatedExpertBundleInstalled is a separate query that checks only
 * the Expert folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using InstallerUI.Infrastructure.Abstract;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUI.Infrastructure.Helpers
{
    [Export]
    public class ObsoleteBundlesInstalledChecker
    {
        private readonly Engine _engine;
        private readonly IRegistrySearch _registrySearch;
        private readonly ILogger _logger;
        private readonly IUiInteractionService _interactionService;

        [ImportingConstructor]
        public ObsoleteBundlesInstalledChecker(
            Engine engine,
            ILogger logger,
            IRegistrySearch registrySearch,
            IUiInteractionService interactionService)
        {
            _engine = engine;
            _logger = logger;
            _registrySearch = registrySearch;
            _interactionService = interactionService;
        }

        /// <summary>
        /// Returns without any UI when nothing obsolete is registered or when installationDirectory
        /// does not exist. Otherwise the user sees the display names that were found before the
        /// engine and UI shut down.
        /// </summary>
        public void Run(string installationDirectory)
        {
            var obsoleteBundles = EnumerateObsoleteBundles();

            if (obsoleteBundles.Length == 0)
            {
                return;
            }

            if (! Directory.Exists(installationDirectory))
            {
                _logger.Log("Workaround: .NET Framework 4.5 installation already registered this bundle in the system");
                return;
            }

            _interactionService.ShowObsoleteBundlesInstalledSync(obsoleteBundles);
            _engine.Quit(1603);
            _interactionService.CloseUiAndExit();
        }

        /// <summary>
        /// Checks whether the deprecated Expert bundle is still installed,
        /// so that end-users are not left stuck with the installer.
        /// </summary>
        public bool IsDeprecatedExpertBundleInstalled()
        {
            _logger.Log($"{nameof(ObsoleteBundlesInstalledChecker)}.{nameof(IsDeprecatedExpertBundleInstalled)}()");

            // True only when some installation.txt, at any depth, sits directly in a folder named
            // Expert in any letter case, for example ...\x\Expert\installation.txt. A missing root
            // folder gives false without enumerating.
            var result = Directory.Exists(Bundle.SecretInstallersFolder) &&
                         Directory
                             .EnumerateFiles(Bundle.SecretInstallersFolder, "installation.txt", SearchOption.AllDirectories)
                             .Select(file => new DirectoryInfo(file.GetParentDirectory()).Name)
                             .Any(s => s.Equals(nameof(BundleType.Expert), StringComparison.InvariantCultureIgnoreCase));

            if (result)
            {
                _logger.Log("Expert is found!!!");
            }
            return result;
        }

        /// <summary>
        /// Returns the registered display names of bundle types that have no up-to-date marker
        /// folder, or an empty array.
        /// </summary>
        private string[] EnumerateObsoleteBundles()
        {
            _logger.Log($"{nameof(ObsoleteBundlesInstalledChecker)}.{nameof(EnumerateObsoleteBundles)}()");

            // Holds the parent-folder names of every installation.txt and compares them
            // case-insensitively, so 'fdp' and 'Fdp' count once. The set is empty when the root
            // folder is absent.
            var correctlyInstalledBundles = new HashSet<string>(
                Directory.Exists(Bundle.SecretInstallersFolder) ?
                    Directory
                        .EnumerateFiles(Bundle.SecretInstallersFolder, "installation.txt", SearchOption.AllDirectories)
                        .Select(file => new DirectoryInfo(file.GetParentDirectory()).Name)
                        :
                Enumerable.Empty<string>(),
                StringComparer.InvariantCultureIgnoreCase);

            if (correctlyInstalledBundles.Count != 0)
                _logger.Log($"Found uptodate bundles: [{string.Join(", ", correctlyInstalledBundles)}]");

            // Keeps upgrade codes only for entries whose key name is missing from that set. For
            // example, a marker in a folder named Fdp drops the Fdp entry from the registry
            // search.
            var targetBundleUpgradeCodes = Bundle
                .BundleTypeToUpgradeCode
                .Where(kv => ! correctlyInstalledBundles.Contains(kv.Key.ToString()))
                .Select(kv => kv.Value)
                .ToArray();

            // Every bundle type is already up to date, so the registry is not searched.
            if (targetBundleUpgradeCodes.Length == 0)
            {
                _logger.Log("Found no obsolete bundles");
                return new string[0];
            }

            // Maps each matched upgrade code to the registration's DisplayName. Codes with no
            // registration or an empty DisplayName are absent from the map.
            var bundlesFromSet = _registrySearch.FindBundlesFromSet(targetBundleUpgradeCodes, "DisplayName");

            if (bundlesFromSet.Count == 0)
            {
                _logger.Log("Found no obsolete bundles");
                return new string[0];
            }

            var obsoleteBundles = bundlesFromSet.Select(kv => kv.Value).ToArray();
            _logger.Log($"Found obsolete bundles: [{string.Join(", ", obsoleteBundles)}]");
            return obsoleteBundles;
        }
    }
}
