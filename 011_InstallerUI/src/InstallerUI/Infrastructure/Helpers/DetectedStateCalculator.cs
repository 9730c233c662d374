/*
 * Works out, for each bundle package that is not skipped and has a group index, the installed
 * version, the install choices to offer and the preselected choice. Installed versions come first
 * from JSON installation.txt records under Bundle.SecretInstallersFolder. For packages missing
 * there, they come from a registry DisplayVersion lookup. Calculate then picks the choices from
 * the engine's detected package states and the launch action captured at construction. The class
 * is a MEF export built through its importing constructor, and Calculate keeps no state between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using InstallerUI.Infrastructure.Abstract;
using InstallerUI.ViewModels;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Newtonsoft.Json;

namespace InstallerUI.Infrastructure.Helpers
{
    [Export]
    public class DetectedStateCalculator
    {
        private readonly Bundle _bundle;

        /// <summary>
        /// Read once from the command when the object is composed, so Calculate always branches on
        /// the action the bundle was started with.
        /// </summary>
        private readonly LaunchAction _initialLaunchAction;

        private readonly IRegistrySearch _registrySearch;

        private readonly ILogger _logger;

        [ImportingConstructor]
        public DetectedStateCalculator(Bundle bundle, Command command, IRegistrySearch registrySearch, ILogger logger)
        {
            this._bundle = bundle;
            this._initialLaunchAction = command.Action;
            this._registrySearch = registrySearch;
            this._logger = logger;
        }

        public Dictionary<string, PackageDetectedState> Calculate(Dictionary<string, PackageState> detectedPackageStates)
        {
            this._logger.Log($"{nameof(PackageDetectedState)}.{nameof(Calculate)}()");

            var installedPackages = new List<InstallationArtifactsOnDisk.InstallationInfo.PackageInfo>();
            if (Directory.Exists(Bundle.SecretInstallersFolder))
            {
                // Searches every subfolder. Each matching file must hold JSON for
                // InstallationInfo, and only packages whose recorded state is Present count as
                // installed.
                foreach (var installationFile in Directory.EnumerateFiles(Bundle.SecretInstallersFolder, "installation.txt", SearchOption.AllDirectories))
                {
                    var info = JsonConvert.DeserializeObject<InstallationArtifactsOnDisk.InstallationInfo>(File.ReadAllText(installationFile));
                    installedPackages.AddRange(info.Packages.Where(p => p.State == RequestState.Present));
                }
            }

            // Ids are matched case-insensitively. When several records name the same id, the first
            // one read keeps its version and the rest are dropped.
            var installedVersions = installedPackages.GroupBy(p => p.Id, StringComparer.InvariantCultureIgnoreCase).Select(g => g.First())
                .ToDictionary(p => p.Id, p => p.Version, StringComparer.InvariantCultureIgnoreCase);
            // Only these packages are analyzed and returned, so packages flagged ShouldSkip or
            // lacking a GroupIndex are absent from the result.
            var packagesToAnalyze = this._bundle.Packages.Values.Where(p => !p.ShouldSkip).Where(p => p.GroupIndex != null).ToArray();
            // Gives each analyzed package with no on-disk record a registry lookup. Every later
            // lookup by package id therefore finds a key, though the value may be null or empty
            // when the registry has nothing.
            foreach (var package in packagesToAnalyze)
            {
                if (!installedVersions.ContainsKey(package.Id))
                {
                    var installedVersion = this._registrySearch.GetParameterValueForPackage(package.ProductCode, package.DisplayName, "DisplayVersion");
                    installedVersions[package.Id] = installedVersion;
                }
            }

            var installOptions = new Dictionary<string, InstallOption[]>(StringComparer.InvariantCultureIgnoreCase);
            var selectedInstallOption = new Dictionary<string, InstallOption>(StringComparer.InvariantCultureIgnoreCase);
            // Only Install, Uninstall and Modify produce entries. For any other action every
            // package falls back to the Skip defaults at the end.
            if (this._initialLaunchAction == LaunchAction.Install)
            {
                foreach (var package in packagesToAnalyze)
                {
                    // An empty version means nothing was found on disk or in the registry, so the
                    // package is offered as new and preselected for install.
                    if (string.IsNullOrEmpty(installedVersions[package.Id]))
                    {
                        installOptions[package.Id] = new[] { InstallOption.Install, InstallOption.Skip };
                        selectedInstallOption[package.Id] = InstallOption.Install;
                        continue;
                    }

                    if (detectedPackageStates.TryGetValue(package.Id, out var detectedState))//в случае блокировки файлов MSI начинает мутить воду и детектит Absent или даже Unknown
                    {
                        // A Present state from the engine takes priority over the version
                        // comparison. Any other or missing state falls through to comparing
                        // versions.
                        if (detectedState == PackageState.Present)
                        {
                            installOptions[package.Id] = new[] { InstallOption.Skip, InstallOption.Remove };
                            selectedInstallOption[package.Id] = InstallOption.Skip;
                            continue;
                        }
                    }   

                    // Both strings must parse as System.Version or the constructor throws. For
                    // example, installed 1.2.0 against bundle 1.10.0 compares 1.2 < 1.10, giving
                    // Update. Equal versions are not less, so they give Downgrade.
                    var mustUpdate = new Version(installedVersions[package.Id]) < new Version(package.Version);
                    installOptions[package.Id] = mustUpdate ? new[] { InstallOption.Update, InstallOption.Remove }
                                                            : new[] { InstallOption.Downgrade, InstallOption.Remove };
                    selectedInstallOption[package.Id] = mustUpdate ? InstallOption.Update : InstallOption.Downgrade;
                    continue;
                }
            }
            else if (this._initialLaunchAction == LaunchAction.Uninstall)
            {
                foreach (var package in packagesToAnalyze)
                {
                    // Nothing installed means nothing to remove, so Skip is the only choice.
                    if (string.IsNullOrEmpty(installedVersions[package.Id]))
                    {
                        installOptions[package.Id] = new[] { InstallOption.Skip };
                        selectedInstallOption[package.Id] = InstallOption.Skip;
                        continue;
                    }

                    if (detectedPackageStates.TryGetValue(package.Id, out var detectedState))//в случае блокировки файлов MSI начинает мутить воду и детектит Absent или даже Unknown
                    {
                        if (detectedState == PackageState.Present)
                        {
                            installOptions[package.Id] = new[] { InstallOption.Skip, InstallOption.Remove };
                            selectedInstallOption[package.Id] = InstallOption.Remove;
                            continue;
                        }
                    }

                    // A version exists but the engine did not report Present, so removal is not
                    // offered.
                    installOptions[package.Id] = new[] { InstallOption.Skip };
                    selectedInstallOption[package.Id] = InstallOption.Skip;
                }
            }
            else if (this._initialLaunchAction == LaunchAction.Modify)
            {
                foreach (var package in packagesToAnalyze)
                {
                    // Same rules as Install, except that a package with no installed version is
                    // offered but preselected as Skip, so Modify changes nothing by default.
                    if (string.IsNullOrEmpty(installedVersions[package.Id]))
                    {
                        installOptions[package.Id] = new[] { InstallOption.Install, InstallOption.Skip };
                        selectedInstallOption[package.Id] = InstallOption.Skip;
                        continue;
                    }

                    if (detectedPackageStates.TryGetValue(package.Id, out var detectedState))//в случае блокировки файлов MSI начинает мутить воду и детектит Absent или даже Unknown
                    {
                        if (detectedState == PackageState.Present)
                        {
                            installOptions[package.Id] = new[] { InstallOption.Skip, InstallOption.Remove };
                            selectedInstallOption[package.Id] = InstallOption.Skip;
                            continue;
                        }
                    }

                    var mustUpdate = new Version(installedVersions[package.Id]) < new Version(package.Version);
                    installOptions[package.Id] = mustUpdate ? new[] { InstallOption.Update, InstallOption.Remove }
                                                           : new[] { InstallOption.Downgrade, InstallOption.Remove };
                    selectedInstallOption[package.Id] = mustUpdate ? InstallOption.Update : InstallOption.Downgrade;
                    continue;
                }
            }

            // Result keys use the default case-sensitive comparer, unlike the working
            // dictionaries. Packages without computed entries get a single Skip option, with Skip
            // selected.
            return packagesToAnalyze.ToDictionary(p => p.Id, p => new PackageDetectedState
            {
                InstalledVersion = installedVersions[p.Id],
                InstallOptions = installOptions.TryGetValue(p.Id, out var options) ? options : new[] { InstallOption.Skip },
                SelectedInstallOption = selectedInstallOption.TryGetValue(p.Id, out var selected) ? selected : InstallOption.Skip,
            });
        }

        /// <summary>
        /// Result for one package: InstalledVersion may be null or empty, and every path through
        /// Calculate sets SelectedInstallOption to one of the InstallOptions entries.
        /// </summary>
        public struct PackageDetectedState
        {
            public string InstalledVersion { get; set; }
            public InstallOption[] InstallOptions { get; set; }
            public InstallOption SelectedInstallOption { get; set; }
        }
    }
}
