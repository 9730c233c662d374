/*
 * Chooses the bundle's launch action from the package states proposed for it and from JSON
 * installation records named installation.txt under Bundle.SecretInstallersFolder, kept in one
 * subfolder per bundle type. Calculate reads the record for this bundle type, and if its Version
 * equals the engine's WixBundleVersion it picks Uninstall or Modify. For Modify it asks
 * EveryPackageIsInstalledInAnotherBundle, which scans the records of the other bundle types.
 * Without a matching record the result is Install or Unknown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Newtonsoft.Json;

namespace InstallerUI.Infrastructure.Helpers {
    [Export]
    public class PlannedLaunchActionCalculator {
        readonly Engine _engine;
        readonly Bundle _bundle;
        readonly Abstract.ILogger _logger;

        [ImportingConstructor]
        public PlannedLaunchActionCalculator(Engine engine, Bundle bundle, Abstract.ILogger logger) {
            _engine = engine;
            _bundle = bundle;
            _logger = logger;
        }

        public LaunchAction Calculate(Dictionary<string, RequestState> proposedPackageStates) {
            _logger.Log( string.Format( "{0}.{1}()", nameof( PlannedLaunchActionCalculator ), nameof( Calculate ) ) );
            string folderName = Path.Combine( Bundle.SecretInstallersFolder, _bundle.BundleType.ToString() );
            string filePath = Path.Combine( folderName, "installation.txt" );
            // Only packages whose bundle entry has a GroupIndex count, and the indexer
            // _bundle[kv.Key] is used for every key in the dictionary.
            var packagesToInstall = proposedPackageStates.Where( kv => _bundle[kv.Key].GroupIndex.HasValue ).ToArray();

            if (Directory.Exists( folderName ) && File.Exists( filePath )) {
                var info = JsonConvert.DeserializeObject<InstallationArtifactsOnDisk.InstallationInfo>( File.ReadAllText( filePath ) );
                // A record with a different version falls through to the Install/Unknown path
                // below, just as if no record existed.
                if (info.Version == _engine.StringVariables["WixBundleVersion"]) {
                    LaunchAction result =
                        packagesToInstall.Select(kv => kv.Value).All(state => state == RequestState.Absent)
                            ? LaunchAction.Uninstall
                            : LaunchAction.Modify;

                    // Modify becomes Uninstall when every package requested Present is already
                    // Present in another bundle type's record. If none is requested Present, for
                    // example when all are in some other non-Absent state, the check passes for an
                    // empty list and gives Uninstall.
                    if (result == LaunchAction.Modify) {
                        var presentPackages = packagesToInstall.Where(p => p.Value == RequestState.Present).Select(p => p.Key).ToArray();
                        if (!EveryPackageIsInstalledInAnotherBundle(presentPackages))
                            return LaunchAction.Modify;
                        return LaunchAction.Uninstall;
                    }
                    return result;
                }
            }

            // This is reached when there is no record or the version does not match. An empty
            // packagesToInstall makes All true, which gives Unknown.
            if (!packagesToInstall.Select( kv => kv.Value ).All( state => state == RequestState.Absent ))
                return LaunchAction.Install;

            return LaunchAction.Unknown;
        }

        bool EveryPackageIsInstalledInAnotherBundle(string[] packages) {
            if (!Directory.Exists(Bundle.SecretInstallersFolder)) {
                return false;
            }

            // Records in folders named after this bundle type, compared case-insensitively, are
            // skipped. From the rest, ids marked Present and listed in Bundle.PackageDependencies
            // are pooled without duplicates.
            var infosIds = Directory.EnumerateFiles( Bundle.SecretInstallersFolder, "installation.txt", SearchOption.AllDirectories )
                                     .Where( file => new DirectoryInfo( Utils.GetParentDirectory( file ) )
                                         .Name.Equals( _bundle.BundleType.ToString(), StringComparison.InvariantCultureIgnoreCase ) == false )
                                     .SelectMany( file =>
                                         JsonConvert.DeserializeObject<InstallationArtifactsOnDisk.InstallationInfo>( File.ReadAllText( file ) )
                                                    .Packages.Where( p => p.State == RequestState.Present )
                                                    .Where( p => Bundle.PackageDependencies.ContainsKey( p.Id ) )
                                                    .Select( p => p.Id ) )
                                     .Distinct().ToArray();
            // Ids are compared case-insensitively, and a single package missing from the pool
            // gives false.
            foreach (var package in packages) {
                if(infosIds.Any( x => package.Equals(x, StringComparison.InvariantCultureIgnoreCase) ) == false)
                    return false;
            }
            return true;
        }
    }
}
