/*
 * Works out, from the user's per-package choices, what this bundle should request for each package
 * and which other installed bundles must be silently uninstalled or repaired. Calculate drives the
 * work. It reads installation records found on disk and marks packages in the other installed
 * bundles Present or Absent against the selections. It then sorts the touched bundles into modify
 * and remove sets and merges the dependency versions needed by this bundle and by surviving
 * bundles, keeping the highest per id. CalculateSilentSetups and
 * CalculateProposedStatesForThisBundle both read that shared DependencyVersions map, so they run
 * after it is built, and the three public dictionaries stay null until Calculate has run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using InstallerUI.Infrastructure.Abstract;
using static InstallerUI.Installations.SilentInstallation;
using InstallerUI.ViewModels;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Newtonsoft.Json;

namespace InstallerUI.Infrastructure.Helpers
{
    /// <summary>
    /// MEF exports the class, and the importing constructor receives the engine, bundle and logger
    /// from the container.
    /// </summary>
    [Export]
    public class PlannedStateCalculator
    {
        /// <summary>
        /// Its WixBundleVersion string variable supplies the version half of this bundle's key.
        /// </summary>
        private readonly Engine _engine;
        /// <summary>
        /// Its BundleType gives the type half of this bundle's key, and it supplies this bundle's
        /// own version of each dependency package.
        /// </summary>
        private readonly Bundle _bundle;
        private readonly ILogger _logger;

        /// <summary>
        /// Key of this bundle in the 'type,version' form used for installed bundles; set by
        /// Calculate and used to leave this bundle out of every installed-bundle pass.
        /// </summary>
        private string _thisBundleKey;
        /// <summary>
        /// Maps each dependency package id to the highest version needed by anything that stays
        /// installed; built in Calculate before the two helper methods read it.
        /// </summary>
        private Dictionary<string, string> DependencyVersions { get; set; }

        /// <summary>
        /// Keyed by bundle type, not by full key; null until Calculate runs and rebuilt on each
        /// call.
        /// </summary>
        public Dictionary<string, SilentInstallationSettings> BundlesToUninstall { get; private set; }
        /// <summary>
        /// Keyed the same way as BundlesToUninstall; holds Repair plans for other bundles whose
        /// package states change.
        /// </summary>
        public Dictionary<string, SilentInstallationSettings> BundlesToModify { get; private set; }
        /// <summary>
        /// Request state for each package of this bundle and each of their dependencies.
        /// </summary>
        public Dictionary<string, RequestState> ProposedPackageStates { get; private set; } 

        /// <summary>
        /// Only stores what it is given; nothing is computed until Calculate is called.
        /// </summary>
        [ImportingConstructor]
        public PlannedStateCalculator(Engine engine, Bundle bundle, ILogger logger)
        {
            _engine = engine;
            _bundle = bundle;
            _logger = logger;
        }

        /// <summary>
        /// Every pass below flattens the groups, so grouping has no effect on the result; only
        /// SelectedInstallOption and InitialState of each package matter.
        /// </summary>
        public void Calculate(PackageViewModel[][] packagesGrouped)
        {
            _logger.Log($"{nameof(PlannedStateCalculator)}.{nameof(Calculate)}()");

            // this bundle packages

            var packages = packagesGrouped.SelectMany(g => g).Where(p => p.SelectedInstallOption != InstallOption.Skip).ToArray();

            // Packages that will be present after this run: any option other than Skip or Remove.
            // Their versions are compared with the copies recorded by other installed bundles.
            var packageActiveWithIds = packages.Where(p => p.SelectedInstallOption != InstallOption.Remove).Select(p
                                                => new
                                                {
                                                    p.Package.Id,
                                                    p.Package.Version
                                                }).ToArray();
            // Skipped packages that are already installed stay as they are; they count like active
            // ones when deciding whether the old version of this bundle goes.
            var packagesIgnoredOnActive = packagesGrouped.SelectMany(g => g).Where(p => p.InitialState == PackageState.Present && p.SelectedInstallOption == InstallOption.Skip).ToArray();

            // Packages the user chose to remove; matching present copies in other bundles are
            // marked Absent below.
            var packageRemove = packages.Where(p => p.SelectedInstallOption == InstallOption.Remove).Select(p => new {p.Package.Id, p.Package.Version}).ToArray();

            // Uses the same 'type,version' shape as keys read from disk, so an installed record of
            // exactly this bundle version compares equal, ignoring case.
            _thisBundleKey = $"{_bundle.BundleType},{_engine.StringVariables["WixBundleVersion"]}";

            // installed bundles packages
            var installedBundlesFull = GetInstalledBundlesWithTheirPackages();

            // Keeps only packages tracked in Bundle.PackageDependencies, so untracked packages
            // never affect the modify or remove decisions. The arrays hold the same package
            // objects as installedBundlesFull, so State changes made below are seen again in
            // CalculateSilentSetups.
            var installedBundlesShort = installedBundlesFull.ToDictionary(kv => kv.Key, kv => kv.Value.Packages.Where(p => Bundle.PackageDependencies.ContainsKey(p.Id)).ToArray(), StringComparer.InvariantCultureIgnoreCase);

            // Bundle keys to produce installedBundlesToModify and installedBundlesToRemove:
              var packagesToUpdateInInstalledOldBundlesAll = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            // Only other bundles are visited; the set collects every key where at least one
            // tracked package matched a selection.
            foreach (var kv in installedBundlesShort.Where(kv => !kv.Key.Equals(_thisBundleKey, StringComparison.InvariantCultureIgnoreCase)))
            {
                foreach (var p in packageActiveWithIds)
                {
                    foreach (var installedPackage in kv.Value)
                    {
                        if (installedPackage.Id.Equals(p.Id, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // An installed copy becomes Present only if it was Absent and its
                            // version equals the selected one; otherwise it becomes Absent.
                            // Example: active 2.1 against installed Absent 2.1 gives Present,
                            // while against installed Present 2.1 or Absent 2.0 it gives Absent.
                            // new Version needs at least major.minor text.
                            installedPackage.State = installedPackage.State == RequestState.Absent
                                                     && new Version(p.Version) == new Version(installedPackage.Version)
                                ? RequestState.Present
                                : RequestState.Absent;
                            // The key is added even when the state did not really change, so the
                            // bundle is sorted into a set below.
                            packagesToUpdateInInstalledOldBundlesAll.Add(kv.Key);
                        }
                    }
                }
                foreach (var p in packageRemove)
                {
                    foreach (var installedPackage in kv.Value)
                    {
                        // Only present copies count; an already absent copy neither changes nor
                        // marks its bundle.
                        if (installedPackage.State == RequestState.Present 
                            && installedPackage.Id.Equals(p.Id, StringComparison.InvariantCultureIgnoreCase))
                        {
                            packagesToUpdateInInstalledOldBundlesAll.Add(kv.Key);
                            installedPackage.State = RequestState.Absent;
                        }
                    }
                }
            }

            // IMPORTANT. Now checking both '-Remove' and '-Active' packages on what installed bundles must be removed:
            var installedBundlesToModify = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            // The query that follows picks the one other installed key whose type part equals this
            // bundle's type. SingleOrDefault yields null when there is none and throws
            // InvalidOperationException if two such versions are recorded.
            var installedBundlesToRemove = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

            // check for different bundle version but the same type as this
            var thisBundleOfDifferentVersion = installedBundlesFull.Keys.Where(k => !k.Equals(_thisBundleKey, StringComparison.InvariantCultureIgnoreCase))
                                                                       .SingleOrDefault(k => k.Split(',')[0].Equals(_bundle.BundleType.ToString(), StringComparison.InvariantCultureIgnoreCase));

            // install new  version (modify old one)
            if (!string.IsNullOrEmpty(thisBundleOfDifferentVersion))
            {
                // In this branch the old version is always uninstalled. Other touched bundles are
                // repaired while any tracked package is non-Absent and uninstalled when all are
                // Absent. The old version stays out of the modify set even if some of its packages
                // are still present.
                if (packageActiveWithIds.Any() || packagesIgnoredOnActive.Any()) // hint only: either active packages or ignored present packages will be sufficient for removing old bundle
                {
                    foreach (var k in packagesToUpdateInInstalledOldBundlesAll.Where(k => !k.Equals(thisBundleOfDifferentVersion, StringComparison.InvariantCultureIgnoreCase))
                                                                              .Where(k => installedBundlesShort[k].Any(p => p.State != RequestState.Absent)))
                        installedBundlesToModify.Add(k);
                  installedBundlesToRemove.Add(thisBundleOfDifferentVersion);
                  foreach (var k in 
                                       packagesToUpdateInInstalledOldBundlesAll.Where(k => installedBundlesShort[k].All(p => p.State == RequestState.Absent)))
                                       installedBundlesToRemove.Add(k);
                }
                else // modify other bundles or uninstall this bundle. Could be absent
                {
                    // With nothing active or kept, the old version of this bundle is sorted like
                    // any other touched bundle. It can only be touched through the remove loop,
                    // and it is uninstalled only if all its tracked packages ended Absent.
                    foreach (var k in
                                         packagesToUpdateInInstalledOldBundlesAll.Where(k => installedBundlesShort[k].Any(p => p.State != RequestState.Absent)))
                                         installedBundlesToModify.Add(k);
                    foreach (var k in
                                         packagesToUpdateInInstalledOldBundlesAll.Where(k => installedBundlesShort[k].All(p => p.State == RequestState.Absent)))
                                         installedBundlesToRemove.Add(k);
                }
            }
            else // modify other bundles. This bundle is not in the system
            {
                // Any and All split the touched keys into two disjoint sets: non-Absent leftovers
                // mean repair, none mean uninstall. Touched keys always have at least one tracked
                // package, so All never passes on an empty list.
                foreach (var k in packagesToUpdateInInstalledOldBundlesAll.Where(k => installedBundlesShort[k].Any(p => p.State != RequestState.Absent)))
                    installedBundlesToModify.Add(k);

                foreach (var k in packagesToUpdateInInstalledOldBundlesAll.Where(k => installedBundlesShort[k].All(p => p.State == RequestState.Absent)))
                    installedBundlesToRemove.Add(k);
            }

            #region Packages dependent on what to install
            // modify or install dependencies:
            var packagesDependendentWithIds = packagesGrouped.SelectMany(g => g)
                                                             .Where(p => p.SelectedInstallOption == InstallOption.Skip && p.InitialState == PackageState.Present
                                                                         || p.SelectedInstallOption != InstallOption.Skip && p.SelectedInstallOption != InstallOption.Remove)
                                                             .ToArray()
                                                             .SelectMany(p => Bundle.PackageDependencies[p.Package.Id])
                                                             .Distinct(StringComparer.InvariantCultureIgnoreCase)
                                                             .Select(p => new
                                                                          {
                                                                              Id = p,
                                                                              Version = _bundle[p].Version
                                                                          }).ToArray();

            // Dependencies still needed by bundles that will be repaired. For each non-Absent
            // tracked package, its dependency ids are looked up in that bundle's own record, so
            // that bundle's recorded version counts. Single requires each such id to appear
            // exactly once in the bundle's package list. The query above does the same for this
            // bundle's packages that end present, using this bundle's versions.
            var installedOldBundlesDependendentPackages = installedBundlesFull.Where(kv => installedBundlesToModify.Contains(kv.Key))
                                                                              .SelectMany(kv => installedBundlesShort[kv.Key].Where(p => p.State != RequestState.Absent)
                                                                              .SelectMany(p => Bundle.PackageDependencies[p.Id])
                                                                              .Distinct(StringComparer.InvariantCultureIgnoreCase).ToArray()
                                                                              .Select(d => installedBundlesFull[kv.Key].Packages.Single(p1 => p1.Id.Equals(d, StringComparison.InvariantCultureIgnoreCase)))
                                                                              .ToArray())
                                                                              .ToArray();

            // No need to modify anything (to 'install') in thisBundleKey package since it will be processed separately. Same package but a newer version - not a new BundleType - use MSI RemovePreviousVersion.
            var installedOldBundlesDependendentPackagesForInstall = installedBundlesFull.Where(kv => !kv.Key.Equals(_thisBundleKey, StringComparison.InvariantCultureIgnoreCase))
                                                                                      .Where(kv => !installedBundlesToModify.Contains(kv.Key))
                                                                                      .Where(kv => !installedBundlesToRemove.Contains(kv.Key))
                                                                                      .SelectMany(kv => installedBundlesShort[kv.Key].Where(p => p.State != RequestState.Absent)
                                                                                      .SelectMany(p => Bundle.PackageDependencies[p.Id])
                                                                                      .Distinct(StringComparer.InvariantCultureIgnoreCase)
                                                                                      .ToArray().Select(d => installedBundlesFull[kv.Key].Packages.Single(p1 => p1.Id.Equals(d, StringComparison.InvariantCultureIgnoreCase)))
                                                                                      .ToArray())
                                                                                      .ToArray();

            // Merges three sources: this bundle's dependencies, those of bundles to be repaired,
            // and those of other bundles neither repaired nor removed; uninstalled bundles add
            // nothing. Per id the highest Version wins. Example: this bundle ships D 1.2 and an
            // untouched bundle still needs D 1.3, so D maps to 1.3. D is later requested Absent in
            // this bundle and Present in that one.
            DependencyVersions = packagesDependendentWithIds
                                                                  .Concat(installedOldBundlesDependendentPackages.Select(p => new { Id = p.Id, Version = p.Version }))
                                                                  .Concat(installedOldBundlesDependendentPackagesForInstall.Select(p => new { Id = p.Id, Version = p.Version }))
                                                                  .GroupBy(p => p.Id, StringComparer.InvariantCultureIgnoreCase)
                                                                  .ToDictionary(g => g.Key, g => g.Max(p => new Version(p.Version)).ToString());
            #endregion

            // Must follow the DependencyVersions assignment, which it reads for every package
            // state.
            CalculateSilentSetups(installedBundlesFull, installedBundlesToRemove, installedBundlesToModify);

            // Also reads DependencyVersions, so this bundle's proposed states agree with the
            // versions chosen for the other bundles.
            CalculateProposedStatesForThisBundle(packagesGrouped);
        }

        private void CalculateSilentSetups(Dictionary<string, InstallationArtifactsOnDisk.InstallationInfo> installedBundlesFull,
                                                     HashSet<string> installedBundlesToRemove,
                                                     HashSet<string> installedBundlesToModify)
        {
            // Recreated on every call, so plans from an earlier Calculate do not carry over.
            BundlesToUninstall = new Dictionary<string, SilentInstallationSettings>(StringComparer.InvariantCultureIgnoreCase);
            BundlesToModify = new Dictionary<string, SilentInstallationSettings>(StringComparer.InvariantCultureIgnoreCase);
            // This bundle's own record is skipped; its packages are covered by
            // ProposedPackageStates instead.
            foreach (var kv in installedBundlesFull.Where(kv => !kv.Key.Equals(_thisBundleKey, StringComparison.InvariantCultureIgnoreCase)))
            {
                // Package list of the installed record; its State values may already have been
                // changed by the matching passes in Calculate.
                var p = kv.Value.Packages;
                // Plans are keyed by the type part only; if two installed keys share a type, the
                // later one in enumeration replaces the earlier plan.
                var bundleType = kv.Key.Split(',')[0];
                // An uninstalled bundle still gets a package list. A package whose id is in
                // DependencyVersions stays Present only when its version is the chosen one; any
                // other package keeps its current State. Lists are sorted by id, ignoring case.
                if (installedBundlesToRemove.Contains(kv.Key)) // remove them all
                    BundlesToUninstall[bundleType] = new SilentInstallationSettings
                                                     {
                                                         Plan = LaunchAction.Uninstall,
                                                         Packages =
                                                             p.Select(
                                                                 p1 =>
                                                                 DependencyVersions.TryGetValue(p1.Id, out var version)
                                                                     ? new SilentInstallationSettings.PackageInfo
                                                                       {
                                                                           Id = p1.Id,
                                                                           RequestState = new Version(version).Equals(new Version(p1.Version)) ? RequestState.Present : RequestState.Absent
                                                                       }
                                                                     : new SilentInstallationSettings.PackageInfo
                                                                       {
                                                                           Id = p1.Id,
                                                                           RequestState = p1.State
                                                                       })
                                                              .OrderBy(p1 => p1.Id, StringComparer.InvariantCultureIgnoreCase)
                                                              .ToArray()
                                                     };
                else
                if (installedBundlesToModify.Contains(kv.Key)) // modify them all by providing their new dependency package list
                    BundlesToModify[bundleType] = new SilentInstallationSettings
                                                  {
                                                      Plan = LaunchAction.Repair,
                                                      Packages =
                                                          p.Select(
                                                              p1 =>
                                                              DependencyVersions.TryGetValue(p1.Id, out var version)
                                                                  ? new SilentInstallationSettings.PackageInfo
                                                                    {
                                                                        Id = p1.Id,
                                                                        RequestState = new Version(version).Equals(new Version(p1.Version)) ? RequestState.Present : RequestState.Absent
                                                                    }
                                                                  : !Bundle.PackageDependencies.ContainsKey(p1.Id)
                                                                      ? new SilentInstallationSettings.PackageInfo
                                                                        {
                                                                            Id = p1.Id,
                                                                            RequestState = RequestState.Absent
                                                                        }
                                                                      : new SilentInstallationSettings.PackageInfo
                                                                        {
                                                                            Id = p1.Id,
                                                                            RequestState = p1.State
                                                                        })
                                                           .OrderBy(p1 => p1.Id, StringComparer.InvariantCultureIgnoreCase)
                                                           .ToArray()
                                                  };
                else
                if (!p.Select(p1=>p1.State).SequenceEqual(p.Select(p1 => DependencyVersions.TryGetValue(p1.Id, out var version)
                                                                               ? new SilentInstallationSettings.PackageInfo
                                                                                 {
                                                                                     Id = p1.Id,
                                                                                     RequestState = new Version(version).Equals(new Version(p1.Version)) ? RequestState.Present : RequestState.Absent
                                                                                 }
                                                                               : !Bundle.PackageDependencies.ContainsKey(p1.Id)
                                                                                   ? new SilentInstallationSettings.PackageInfo
                                                                                     {
                                                                                         Id = p1.Id,
                                                                                         RequestState = RequestState.Absent
                                                                                     }
                                                                                   : new SilentInstallationSettings.PackageInfo
                                                                                     {
                                                                                         Id = p1.Id,
                                                                                         RequestState = p1.State
                                                                                     }).Select(p1 => p1.RequestState)))
                {
                    // Reached for bundles neither removed nor marked for repair, and only when the
                    // recomputed states differ from the current ones, compared in the original
                    // order. Such a bundle gets the same Repair plan as marked bundles, where an
                    // id neither in DependencyVersions nor tracked by Bundle.PackageDependencies
                    // is requested Absent. Example: an untouched bundle holding D 1.2 while D maps
                    // to 1.3 gets D Absent and so a Repair plan.
                    BundlesToModify[bundleType] = new SilentInstallationSettings
                                                  {
                                                      Plan = LaunchAction.Repair,
                                                      Packages = p.Select(p1 =>
                                                                              DependencyVersions.TryGetValue(p1.Id, out var version)
                                                                                  ? new SilentInstallationSettings.PackageInfo
                                                                                    {
                                                                                        Id = p1.Id,
                                                                                        RequestState = new Version(version).Equals(new Version(p1.Version)) ? RequestState.Present : RequestState.Absent
                                                                                    }
                                                                                  : !Bundle.PackageDependencies.ContainsKey(p1.Id)
                                                                                      ? new SilentInstallationSettings.PackageInfo
                                                                                        {
                                                                                            Id = p1.Id,
                                                                                            RequestState = RequestState.Absent
                                                                                        }
                                                                                      : new SilentInstallationSettings.PackageInfo
                                                                                        {
                                                                                            Id = p1.Id,
                                                                                            RequestState = p1.State
                                                                                        })
                                                                  .ToArray().OrderBy(p1 => p1.Id, StringComparer.InvariantCultureIgnoreCase)
                                                                  .ToArray()
                                                  };
                }
            }
        }


        /// <summary>
        /// Returns an empty map when the folder is missing, otherwise one entry per
        /// installation.txt found at any depth below it.
        /// </summary>
        private static Dictionary<string, InstallationArtifactsOnDisk.InstallationInfo> GetInstalledBundlesWithTheirPackages()
        {
            return !Directory.Exists(Bundle.SecretInstallersFolder) 
                ? new Dictionary<string, InstallationArtifactsOnDisk.InstallationInfo>()
                : Directory.EnumerateFiles(Bundle.SecretInstallersFolder, "installation.txt", SearchOption.AllDirectories)
                          .Select(file => 
                                  {
                                      // Each file must hold the JSON form of InstallationInfo;
                                      // malformed content makes the deserializer throw.
                                      var installationInfo = JsonConvert.DeserializeObject<InstallationArtifactsOnDisk.InstallationInfo>(File.ReadAllText(file));
                                      // The key has the same 'type,version' shape as
                                      // _thisBundleKey; two files yielding the same key, ignoring
                                      // case, make ToDictionary throw ArgumentException.
                                      return new
                                             {
                                                 // dir name == Bundle Guid == Bundle type
                                                 Key = $"{new DirectoryInfo(Utils.GetParentDirectory(file)).Name},{installationInfo.Version}",
                                                 Value = installationInfo
                                             };
                                  })
                          .ToDictionary(kv => kv.Key, kv => kv.Value, StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Entries are written in iteration order, so when an id is both a package and a dependency
        /// of another package, the last write for that id wins.
        /// </summary>
        private void CalculateProposedStatesForThisBundle(PackageViewModel[][] packagesGrouped)
        {
            // Recreated per call so states from an earlier selection are dropped.
            ProposedPackageStates = new Dictionary<string, RequestState>(StringComparer.InvariantCultureIgnoreCase);

            // Dependencies are handled for every package, removed ones included. A dependency is
            // Present only if DependencyVersions holds exactly this bundle's version of it. One
            // needed only by removed packages, or whose highest needed version comes from another
            // bundle, ends Absent.
            foreach (var packageView in packagesGrouped.SelectMany(g => g))
            {
                var packageId = packageView.Package.Id;
                var presentState = packageView.InitialState;
                var installOption = packageView.SelectedInstallOption;
                // Present for installed packages the user skipped and for any option other than
                // Skip or Remove; Absent for removals and for skipped packages that are not
                // present. This matches the filter used for the dependency list in Calculate.
                var requestState = installOption == InstallOption.Skip && presentState == PackageState.Present || installOption != InstallOption.Skip && installOption != InstallOption.Remove
                                       ? RequestState.Present
                                       : RequestState.Absent;
                // calculating dependent packages
                if (Bundle.PackageDependencies.TryGetValue(packageView.Package.Id, out var deps))
                    foreach (var bundleDependentPackage in deps)
                        ProposedPackageStates[bundleDependentPackage] = DependencyVersions.TryGetValue(bundleDependentPackage, out var version) && new Version(version) == new Version(_bundle.Packages[bundleDependentPackage].Version)
                                                                            ? RequestState.Present 
                                                                            : RequestState.Absent;
                // this bundle package
                ProposedPackageStates[packageId] = requestState;
            }
        }
    }
}
