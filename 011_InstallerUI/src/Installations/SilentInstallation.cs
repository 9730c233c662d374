/*
 * Loads an optional JSON plan file from the temp folder and uses it to steer a bootstrapper run: a
 * launch action plus a requested state per package. InitFromArtifact must run first. It sets Plan
 * and, when the file exists, ProposedPackageStates and the flag that SetPackagePlanState checks.
 * Detected package states are collected separately and are only read for logging.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using InstallerUI.Infrastructure.Abstract;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Newtonsoft.Json;

namespace InstallerUI.Installations
{
    [Export]
    public class SilentInstallation
    {
        public static readonly string ArtifactPath = Path.Combine(Path.GetTempPath(), "BrasaTor.InstallationPlan.txt");

        private readonly ILogger _logger;
        readonly public Dictionary<string, PackageState> DetectedPackageStates = new Dictionary<string, PackageState>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Set by InitFromArtifact. While it is false, SetPackagePlanState leaves each package's
        /// engine-proposed state untouched.
        /// </summary>
        bool _artifactFound = false;

        public Dictionary<string, RequestState> ProposedPackageStates { get; private set; }
        public LaunchAction Plan { get; private set; }

        public class SilentInstallationSettings
        {
            public PackageInfo[] Packages { get; set; }
            public class PackageInfo
            {
                public string Id { get; set; }
                public RequestState RequestState { get; set; }
            }

            public LaunchAction Plan { get; set; }
        }


        [ImportingConstructor]
        public SilentInstallation(ILogger logger)
        {
            _logger = logger;
        }

        public void InitFromArtifact()
        {
            _logger.Log(string.Format("{0}.{1}()", nameof(SilentInstallation), nameof(InitFromArtifact)));
            _artifactFound = File.Exists(ArtifactPath);
            if (_artifactFound)
            {
                var s = JsonConvert.DeserializeObject<SilentInstallationSettings>(File.ReadAllText(ArtifactPath));
                _logger.LogState("silentSettings", s);

                // Ids compare case-insensitively, so ids that differ only in case count as
                // duplicates, and any duplicate makes ToDictionary throw. A missing Packages array
                // also throws here.
                ProposedPackageStates = s.Packages.ToDictionary(p => p.Id, p => p.RequestState, StringComparer.InvariantCultureIgnoreCase);
                Plan = s.Plan;
            }
            else
            {
                _logger.Log("Artifact not found. Use default path");
                // Without the file, ProposedPackageStates stays null and the run defaults to
                // uninstall.
                Plan = LaunchAction.Uninstall;
            }
        }

        public void RemberDetectedPackage(string packageId, PackageState packageState)
        {
            DetectedPackageStates[packageId] = packageState;
        }

        public void SetPackagePlanState(PlanPackageBeginEventArgs e)
        {
            if (_artifactFound)
            {
                // A package left out of the file is set to RequestState.None. For example, a file
                // naming only package A leaves package B unrequested.
                e.State = ProposedPackageStates.TryGetValue(e.PackageId, out RequestState packageState) ? packageState : RequestState.None;
            }
        }
    }
}
