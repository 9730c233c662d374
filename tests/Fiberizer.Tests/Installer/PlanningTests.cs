/*
 * Tests of installer planning. PlannedStateCalculator decides which installed bundles to uninstall
 * or modify and which package states to propose. PlannedLaunchActionCalculator turns proposed
 * states into a launch action. Both read the installation records that Installed writes under
 * Bundle.SecretInstallersFolder. Each test gets its own temporary folder for that static, restored
 * in Dispose. It also gets a Burn Engine built by reflection around ExampleEngine, and this bundle
 * with its two packages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using InstallerUI.Example;
using InstallerUI.Infrastructure;
using InstallerUI.Infrastructure.Helpers;
using InstallerUI.Installations;
using InstallerUI.ViewModels;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;
using InstallationInfo = InstallerUI.Infrastructure.Helpers.InstallationArtifactsOnDisk.InstallationInfo;

namespace Fiberizer.Tests.Installer
{
    // This bundle: Fd 2.0.0.0 with Fiberizer Desktop 10.0.0.0 and the shared Safe Native Service 10.0.0.0 it needs.
    public class PlanningTests : IDisposable
    {
        /// <summary>
        /// The static folder is saved so Dispose can put it back after the test redirects it.
        /// </summary>
        private readonly string _previousFolder = Bundle.SecretInstallersFolder;
        private readonly Engine _engine;
        private readonly Bundle _bundle = new Bundle { Name = "Fiberizer Desktop", UpgradeCode = Bundle.BundleTypeToUpgradeCode[BundleType.Fd], BundleType = BundleType.Fd };

        public PlanningTests()
        {
            // A random temporary folder, so the calculators see only the records this test writes.
            Bundle.SecretInstallersFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Burn's Engine wraps the engine interface; its constructor is internal
            _engine = (Engine)Activator.CreateInstance(typeof(Engine), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { new ExampleEngine() }, null);
            _bundle.Packages["FiberizerDesktop"] = new Package { Id = "FiberizerDesktop", DisplayName = "Fiberizer Desktop", Version = "10.0.0.0", GroupIndex = 0 };
            _bundle.Packages["SafeNativeService"] = new Package { Id = "SafeNativeService", DisplayName = "Safe Native Service", Version = "10.0.0.0" };
        }

        public void Dispose()
        {
            // The folder exists only if Installed ran, so deletion is guarded.
            if (Directory.Exists(Bundle.SecretInstallersFolder))
                Directory.Delete(Bundle.SecretInstallersFolder, true);
            Bundle.SecretInstallersFolder = _previousFolder;
        }

        // an installed bundle's record: packages as "Id Version State"
        private static void Installed(BundleType bundleType, string version, params string[] packages)
        {
            // One folder per bundle type, named after the enum value, with the record stored as
            // JSON in installation.txt.
            var folder = Directory.CreateDirectory(Path.Combine(Bundle.SecretInstallersFolder, bundleType.ToString())).FullName;
            File.WriteAllText(Path.Combine(folder, "installation.txt"), new InstallationInfo
            {
                Version = version,
                InstallationDirectory = "C:\\BrasaTor",
                Packages = packages.Select(p => p.Split(' ')).Select(p => new InstallationInfo.PackageInfo
                    { Id = p[0], Version = p[1], State = (RequestState)Enum.Parse(typeof(RequestState), p[2]) }).ToArray(),
            }.ToJson());
        }

        /// <summary>
        /// Plans one group holding only the desktop package, currently absent, with the chosen
        /// option. The shared service is not listed, yet the tests expect it to be proposed
        /// Present.
        /// </summary>
        private PlannedStateCalculator PlanDesktop(InstallOption option)
        {
            var calculator = new PlannedStateCalculator(_engine, _bundle, new Logger(_engine));
            calculator.Calculate(new[]
            {
                new[] { new PackageViewModel { Package = _bundle["FiberizerDesktop"], InitialState = PackageState.Absent, SelectedInstallOption = option } },
            });
            return calculator;
        }

        /// <summary>
        /// Flattens a silent plan into "Id State" pairs in the plan's own order, so one string
        /// comparison checks every package.
        /// </summary>
        private static string States(SilentInstallation.SilentInstallationSettings settings) =>
            string.Join(", ", settings.Packages.Select(p => $"{p.Id} {p.RequestState}"));

        [Fact]
        public void Older_version_of_this_bundle_is_uninstalled_and_its_older_shared_service_replaced()
        {
            // Fd 1.0.0.0 also shipped LtSync, which the new Fd does not
            Installed(BundleType.Fd, "1.0.0.0", "FiberizerDesktop 9.0.0.0 Present", "LtSync 9.0.0.0 Present", "SafeNativeService 9.0.0.0 Present");

            var plan = PlanDesktop(InstallOption.Update);

            // The same-type older bundle is uninstalled, not modified. Its plan removes the
            // desktop and the older service but keeps LtSync Present, because the new bundle does
            // not ship it.
            Assert.Empty(plan.BundlesToModify);
            Assert.Equal(LaunchAction.Uninstall, plan.BundlesToUninstall["Fd"].Plan);
            Assert.Equal("FiberizerDesktop Absent, LtSync Present, SafeNativeService Absent", States(plan.BundlesToUninstall["Fd"]));
            Assert.Equal(RequestState.Present, plan.ProposedPackageStates["FiberizerDesktop"]);
            Assert.Equal(RequestState.Present, plan.ProposedPackageStates["SafeNativeService"]);
        }

        [Fact]
        public void Other_bundle_holding_an_older_shared_service_is_modified_to_use_the_newer_one()
        {
            Installed(BundleType.Sorse, "1.0.0.0", "Sorse 1.0.0.0 Present", "SafeNativeService 9.0.0.0 Present");

            var plan = PlanDesktop(InstallOption.Install);

            Assert.Empty(plan.BundlesToUninstall);
            // The other bundle is repaired with the older service set Absent and its own package
            // kept. This bundle then proposes the newer service as Present.
            Assert.Equal(LaunchAction.Repair, plan.BundlesToModify["Sorse"].Plan);
            Assert.Equal("SafeNativeService Absent, Sorse Present", States(plan.BundlesToModify["Sorse"]));
            Assert.Equal(RequestState.Present, plan.ProposedPackageStates["SafeNativeService"]);
        }

        [Fact]
        public void Launch_action_follows_what_is_installed()
        {
            var calculator = new PlannedLaunchActionCalculator(_engine, _bundle, new Logger(_engine));
            var desktop = new Dictionary<string, RequestState> { { "FiberizerDesktop", RequestState.Present }, { "SafeNativeService", RequestState.Present } };
            var none = new Dictionary<string, RequestState> { { "FiberizerDesktop", RequestState.Absent }, { "SafeNativeService", RequestState.Absent } };

            // With nothing installed, wanting the desktop means Install, and wanting nothing means
            // Unknown.
            Assert.Equal(LaunchAction.Install, calculator.Calculate(desktop));
            Assert.Equal(LaunchAction.Unknown, calculator.Calculate(none));

            Installed(BundleType.Fd, "2.0.0.0", "FiberizerDesktop 10.0.0.0 Present", "SafeNativeService 10.0.0.0 Present");
            // Once this bundle's own record exists, keeping its packages means Modify, and
            // dropping them means Uninstall.
            Assert.Equal(LaunchAction.Modify, calculator.Calculate(desktop));
            Assert.Equal(LaunchAction.Uninstall, calculator.Calculate(none));

            // Fd+ holds Fiberizer Desktop too: this bundle has nothing of its own left
            Installed(BundleType.Fdp, "2.0.0.0", "FiberizerDesktop 10.0.0.0 Present");
            Assert.Equal(LaunchAction.Uninstall, calculator.Calculate(desktop));
        }
    }
}
