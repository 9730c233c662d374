using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace InstallerUI.Infrastructure
{
    // The bundle this bootstrapper application runs in (read from BootstrapperApplicationData.xml) and what every
    // BrasaTor bundle shares: their upgrade codes, their main packages with the packages these depend on, and the
    // folder where each installed bundle keeps its installation.txt and a copy of its setup.exe.
    public class Bundle
    {
        public static string SecretInstallersFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BrasaTor", "Installers");

        public static readonly Dictionary<BundleType, string> BundleTypeToUpgradeCode = new Dictionary<BundleType, string>
        {
            { BundleType.Expert, "{FCAC0146-122C-4898-BE1D-AB80C267F43D}" },
            { BundleType.Fdp, "{7D4C6325-6222-4689-BDE3-CBDAABF40294}" },
            { BundleType.Fd, "{E50D41A2-0D47-4BE1-B684-787573BC27CC}" },
            { BundleType.LtSync, "{8032360B-F806-4B46-AC85-65067CAAF021}" },
            { BundleType.Scope, "{40453B7A-9F43-466F-BA12-0A840F96DC32}" },
            { BundleType.Sorse, "{2E46FA82-E293-486D-90AE-2A425251D097}" },
        };

        public static readonly Dictionary<string, BundleType> UpgradeCodeToBundleType =
            BundleTypeToUpgradeCode.ToDictionary(kv => kv.Value, kv => kv.Key, StringComparer.InvariantCultureIgnoreCase);

        // main package -> the shared packages it needs; a package that no bundle shows is not a key
        public static readonly Dictionary<string, string[]> PackageDependencies = new Dictionary<string, string[]>(StringComparer.InvariantCultureIgnoreCase)
        {
            { "FiberizerDesktop", new[] { "SafeNativeService" } },
            { "Fdp", new[] { "SafeNativeService" } },
            { "FiberizerScope", new string[0] },
            { "LtSync", new string[0] },
            { "Sorse", new[] { "SafeNativeService" } },
        };

        public static readonly string[] AllPossiblePackageNames = { "Fiberizer Desktop", "Fdp", "Fiberizer Scope", "LtSync", "Sorse", "Safe Native Service" };

        public string Name { get; set; }

        public string UpgradeCode { get; set; }

        public BundleType BundleType { get; set; }

        public Dictionary<string, Package> Packages { get; } = new Dictionary<string, Package>(StringComparer.InvariantCultureIgnoreCase);

        public Package this[string packageId] => Packages[packageId];

        public bool ContainsKey(string packageId) => Packages.ContainsKey(packageId);

        // packages built for the other bitness (Id ending in _x86 on a 64-bit Windows, _x64 on a 32-bit one) are skipped
        public void FilterBasedOnOSBitness(bool is64BitOperatingSystem)
        {
            foreach (var package in Packages.Values)
                package.ShouldSkip = package.Id.EndsWith(is64BitOperatingSystem ? "_x86" : "_x64", StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
