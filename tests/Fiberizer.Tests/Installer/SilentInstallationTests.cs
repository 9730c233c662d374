/*
 * Checks that a silent run follows the plan file that another bundle writes at
 * SilentInstallation.ArtifactPath. The package states change as the file says, and not only as the
 * launch action implies. ExampleEngine.Run updates the packages dictionary, so the dictionary
 * carries state from the install step to the uninstall step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using InstallerUI.Example;
using InstallerUI.Infrastructure.Helpers;
using InstallerUI.Installations;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;
using PackageInfo = InstallerUI.Installations.SilentInstallation.SilentInstallationSettings.PackageInfo;

namespace Fiberizer.Tests.Installer
{
    public class SilentInstallationTests
    {
        // The plan file another bundle writes (UiInstallation) before it runs this bundle silently.
        private static void WritePlan(LaunchAction plan, RequestState desktop, RequestState service)
        {
            File.WriteAllText(SilentInstallation.ArtifactPath, new SilentInstallation.SilentInstallationSettings
            {
                Plan = plan,
                Packages = new[]
                {
                    new PackageInfo { Id = "FiberizerDesktop", RequestState = desktop },
                    new PackageInfo { Id = "SafeNativeService", RequestState = service },
                },
            }.ToJson());
        }

        [Fact]
        public void Bundle_run_silently_installs_then_uninstalls_as_the_plan_file_says()
        {
            // Both packages start absent. Run changes this dictionary in place, and the second run
            // starts from what the first one left.
            var packages = new Dictionary<string, PackageState> { { "FiberizerDesktop", PackageState.Absent }, { "SafeNativeService", PackageState.Absent } };
            try
            {
                WritePlan(LaunchAction.Install, RequestState.Present, RequestState.Present);
                // Display.None makes the run silent, and 0 is the expected exit code.
                Assert.Equal(0, ExampleEngine.Run(AppDomain.CurrentDomain.BaseDirectory, Display.None, LaunchAction.Install, packages));
                Assert.Equal(PackageState.Present, packages["FiberizerDesktop"]);
                Assert.Equal(PackageState.Present, packages["SafeNativeService"]);

                // another bundle still needs the shared service: its plan keeps it
                WritePlan(LaunchAction.Uninstall, RequestState.Absent, RequestState.Present);
                // The launch action is Uninstall, yet the plan asks for the service Present, so
                // only the desktop is removed.
                Assert.Equal(0, ExampleEngine.Run(AppDomain.CurrentDomain.BaseDirectory, Display.None, LaunchAction.Uninstall, packages));
                Assert.Equal(PackageState.Absent, packages["FiberizerDesktop"]);
                Assert.Equal(PackageState.Present, packages["SafeNativeService"]);
            }
            finally
            {
                // The plan file lives at one fixed path, so it is deleted even when an assertion
                // fails and cannot steer a later run.
                File.Delete(SilentInstallation.ArtifactPath);
            }
        }
    }
}
