/*
 * Reads product registrations under the HKLM Uninstall keys, checking both the 32-bit and 64-bit
 * registry views and both the plain and Wow6432Node paths. IterateGuids walks every brace-named
 * subkey and hands it to a callback until one returns an Ok SearchResult; that result's Value
 * becomes the answer. Entries with a BundleUpgradeCode value are treated as bundles and all others
 * as packages. Package lookups first open the key named by the product code through
 * SearchByProductCode, and fall back to a DisplayName scan only when that yields null. MEF shares
 * one instance of this class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using InstallerUI.Infrastructure.Abstract;
using Microsoft.Win32;

namespace InstallerUI.Infrastructure.Helpers
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IRegistrySearch))]
    public class RegistrySearch : IRegistrySearch
    {
        /// <summary>
        /// Shared 'not found yet, keep going' result. SearchResult is a struct, so every return
        /// hands back a copy.
        /// </summary>
        private static readonly SearchResult ContinueSearch = new SearchResult {Ok = false};
        /// <summary>
        /// Search order puts the 32-bit view before the 64-bit view.
        /// </summary>
        private static readonly RegistryView[] RegistryViews = {RegistryView.Registry32, RegistryView.Registry64};
        /// <summary>
        /// Within each view the plain Uninstall path is read before the Wow6432Node one, so one
        /// registration may be met more than once.
        /// </summary>
        private static readonly string[] RegistrationPaths =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall",
        };

        private readonly ILogger _logger;

        [ImportingConstructor]
        public RegistrySearch(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Maps each target upgrade code, spelled as in targetBundleUpgradeCodes, to the
        /// registration's parameterName value. The scan stops early only once every target is
        /// found: with targets [A, B], a key with A gives Count 1 and the scan continues, and a
        /// later key with B gives Count 2 and stops it. The dictionary itself is returned;
        /// IterateGuids' own result stays null here.
        /// </summary>
        public Dictionary<string, string> FindBundlesFromSet(string[] targetBundleUpgradeCodes, string parameterName)
        {
            _logger.Log($"{nameof(FindBundlesFromSet)}");
            var bundles = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            IterateGuids(
                registryKey =>
                {
                    // BundleUpgradeCode is read as a multi-string. A missing value, a value of
                    // another type or a null key means a non-bundle entry, which is skipped.
                    var bundleUpgradeCodes = registryKey?.GetValue("BundleUpgradeCode") as string[];
                    if (bundleUpgradeCodes == null)
                    {
                        return ContinueSearch;
                    }
                    // bundles have only one UpgradeCode
                    foreach (var bundleUpgradeCode in bundleUpgradeCodes)
                    {
                        // Every path through this loop body returns, so only the first code in the
                        // multi-string is compared, ignoring case, against the targets.
                        var targetBundleUpgradeCode =
                            targetBundleUpgradeCodes.FirstOrDefault(
                                code => code.Equals(bundleUpgradeCode, StringComparison.InvariantCultureIgnoreCase));
                        if (string.IsNullOrEmpty(targetBundleUpgradeCode))
                        {
                            return ContinueSearch;
                        }

                        // find package parameter
                        var parameterValue = registryKey.GetValue(parameterName) as string;
                        if (string.IsNullOrEmpty(parameterValue))
                        {
                            return ContinueSearch;
                        }

                        // bundle found
                        bundles[targetBundleUpgradeCode] = parameterValue;
                        var bitness = registryKey.View == RegistryView.Registry32 ? "32bit" : "64bit";
                        _logger.Log($"found by BundleUpgradeCode key={registryKey.Name}, {bitness}, {targetBundleUpgradeCode}");
                        // A later registration with the same code overwrites the earlier value, so
                        // Count stays equal to the number of distinct codes found.
                        return new SearchResult {Ok = bundles.Count == targetBundleUpgradeCodes.Length};
                    }

                    return ContinueSearch;
                });

            return bundles;
        }

        /// <summary>
        /// Returns the values of parameterNames, in the same order, from the first registration
        /// that lists bundleUpgradeCode among its upgrade codes. For example, names [DisplayName,
        /// DisplayVersion] give a two-element array. Returns null when no such registration has all
        /// of them as non-empty strings.
        /// </summary>
        public string[] GetParameterValueForBundle(string bundleUpgradeCode, params string[] parameterNames)
        {
            _logger.Log($"{nameof(GetParameterValueForBundle)}");
            return IterateGuids(
                registryKey =>
                {
                    var bundleUpgradeCodes = registryKey?.GetValue("BundleUpgradeCode") as string[];
                    if (bundleUpgradeCodes == null)
                    {
                        return ContinueSearch;
                    }

                    // Unlike FindBundlesFromSet, every listed upgrade code is checked, not only
                    // the first.
                    if (bundleUpgradeCodes.All(
                        code => !code.Equals(bundleUpgradeCode, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        return ContinueSearch;
                    }

                    var values = parameterNames.Select(pn => registryKey.GetValue(pn) as string).ToArray();

                    // A registration missing any one value is passed over, so the array never
                    // holds partial results.
                    if (values.Any(string.IsNullOrEmpty))
                    {
                        return ContinueSearch;
                    }

                    // bundle found
                    var bitness = registryKey.View == RegistryView.Registry32 ? "32bit" : "64bit";
                    var msg = string.Join(", ", parameterNames.Zip(values, (pn, pv) => $"({pn}, {pv})"));
                    _logger.Log($"found by BundleUpgradeCode key={registryKey.Name}, {bitness}, {msg}");
                    return new SearchResult { Ok = true, Value = values };
                }) as string[];
        }

        /// <summary>
        /// Returns parameterName from the first non-bundle registration whose DisplayName equals
        /// any of packageNames, ignoring case, or null. A name match with an empty parameter value
        /// lets the scan continue to later keys.
        /// </summary>
        public string GetParameterValueForPackages(string[] packageNames, string parameterName)
        {
            _logger.Log($"{nameof(GetParameterValueForPackages)}");
            return IterateGuids(
                registryKey =>
                {
                    const string bundleUpgradeCodeName = "BundleUpgradeCode";
                    // Any BundleUpgradeCode value, whatever its type, marks a bundle, so only
                    // packages are considered.
                    if (registryKey?.GetValue(bundleUpgradeCodeName) != null)
                    {
                        return ContinueSearch;
                    }

                    // find package parameter
                    const string displayName = "DisplayName";
                    var displayNameValue = registryKey?.GetValue(displayName) as string;
                    if (string.IsNullOrEmpty(displayNameValue))
                    {
                        return ContinueSearch;
                    }

                    if (packageNames.All(
                        pckgNm =>
                            !pckgNm.Equals(displayNameValue, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        return ContinueSearch;
                    }

                    var parameterValue = registryKey.GetValue(parameterName) as string;
                    if (string.IsNullOrEmpty(parameterValue))
                    {
                        return ContinueSearch;
                    }

                    // package found
                    var bitness = registryKey.View == RegistryView.Registry32 ? "32bit" : "64bit";
                    _logger.Log(
                        $"found by DisplayName key={registryKey.Name}, {bitness}, {parameterName}={parameterValue}");
                    return new SearchResult {Ok = true, Value = parameterValue};
                }) as string;
        }

        /// <summary>
        /// The product-code lookup wins. The DisplayName scan runs only when no product-code key
        /// holds a non-empty parameterName value.
        /// </summary>
        public string GetParameterValueForPackage(string productCode, string displayName, string parameterName)
        {
            _logger.Log($"{nameof(GetParameterValueForPackage)}");
            Func<RegistryKey, string> searchFunc = registryKey =>
            {
                // Returning null for a missing or empty value makes both searches treat the key as
                // a miss and move on.
                var val = registryKey.GetValue(parameterName) as string;
                if (string.IsNullOrEmpty(val))
                {
                    return null;
                }

                _logger.Log($"({parameterName}, {val})");
                return val;
            };
            return SearchByProductCode(productCode, searchFunc) ??
                    SearchByDisplayNameForPackage(displayName, searchFunc);
        }

        /// <summary>
        /// Works like the three-argument overload but accepts only a registration whose
        /// DisplayVersion equals displayVersion. displayVersion is parsed once up front, so an
        /// unparsable string throws before any registry access.
        /// </summary>
        public string GetParameterValueForPackage(string productCode, string displayName, string displayVersion, string parameterName)
        {
            _logger.Log($"{nameof(GetParameterValueForPackage)}");
            var targetVersion = new Version(displayVersion);
            Func<RegistryKey, string> searchFunc = registryKey =>
            {
                var pkgVersionStr = registryKey.GetValue("DisplayVersion") as string;
                if (string.IsNullOrEmpty(pkgVersionStr))
                {
                    return null;
                }
                // System.Version equality compares every component, so 1.2 and 1.2.0 differ. An
                // unparsable DisplayVersion in a registration throws out of the search rather than
                // being skipped.
                if (targetVersion != new Version(pkgVersionStr))
                {
                    return null;
                }

                var val = registryKey.GetValue(parameterName) as string;
                if (string.IsNullOrEmpty(val))
                {
                    return null;
                }
                _logger.Log($"({parameterName}, {val})");
                return val;
            };
            return SearchByProductCode(productCode, searchFunc) ??
                   SearchByDisplayNameForPackage(displayName, searchFunc);
        }

        /// <summary>
        /// Returns the highest DisplayVersion among the product-code keys and all same-named
        /// packages, or null when none has one.
        /// </summary>
        public Version GetMaxDisplayVersionForPackage(string productCode, string displayName)
        {
            _logger.Log($"{nameof(GetMaxDisplayVersionForPackage)}");
            Version maxVersionSoFar = null;
            // Always returns null, so neither search stops early and every candidate key is
            // visited. The highest version is kept in the captured maxVersionSoFar: for example,
            // 1.0.5 followed by 1.2 leaves 1.2.
            Func<RegistryKey, string> searchFunc = registryKey =>
            {
                var pkgVersionStr = registryKey.GetValue("DisplayVersion") as string;
                if (string.IsNullOrEmpty(pkgVersionStr))
                {
                    return null;
                }
                _logger.Log($"(DisplayVersion, {pkgVersionStr})");
                if (maxVersionSoFar == null || maxVersionSoFar < new Version(pkgVersionStr))
                {
                    maxVersionSoFar = new Version(pkgVersionStr);
                }
                return null;
            };
            // Both searches run unconditionally, unlike the ?? chains above, because a version
            // found by name may be higher than one found by product code.
            SearchByProductCode(productCode, searchFunc);
            SearchByDisplayNameForPackage(displayName, searchFunc);
            return maxVersionSoFar;
        }

        /// <summary>
        /// Opens Uninstall\productCode directly in each view and path and returns the first
        /// non-null callback result, or null. Unlike the scans, it does not check whether the key
        /// is a bundle.
        /// </summary>
        private T SearchByProductCode<T>(string productCode, Func<RegistryKey, T> getParameterValues) where T : class
        {
            foreach (var registryView in RegistryViews)
            {
                using (var registryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                {
                    foreach (var registrationPath in RegistrationPaths.Select(registrationPath => $@"{registrationPath}\{productCode}"))
                    {
                        using (var parameterKey = registryKey.OpenSubKey(registrationPath))
                        {
                            if (parameterKey == null)
                            {
                                continue;
                            }

                            var res = getParameterValues(parameterKey);
                            if (res == null)
                            {
                                continue;
                            }

                            var bitness = registryView == RegistryView.Registry32 ? "32bit" : "64bit";
                            _logger.Log($"key={registrationPath}, {bitness}");
                            return res;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Scans package registrations whose DisplayName equals displayName, ignoring case, and
        /// returns the first non-null callback result cast back to T.
        /// </summary>
        private T SearchByDisplayNameForPackage<T>(string displayName, Func<RegistryKey, T> getParameterValues) where T : class
        {
            return IterateGuids(
                registryKey =>
                {
                    // focus on packages
                    const string bundleUpgradeCodeName = "BundleUpgradeCode";
                    if (registryKey?.GetValue(bundleUpgradeCodeName) != null)
                    {
                        return ContinueSearch;
                    }

                    // find package parameter
                    const string displayNameName = "DisplayName";
                    var displayNameValue = registryKey?.GetValue(displayNameName) as string;
                    if (string.IsNullOrEmpty(displayNameValue))
                    {
                        return ContinueSearch;
                    }

                    // displayName is dereferenced here, so a null name throws as soon as a package
                    // with a DisplayName is reached.
                    if (!displayName.Equals(displayNameValue, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return ContinueSearch;
                    }

                    var parameterValue = getParameterValues(registryKey);
                    if (parameterValue == null)
                    {
                        return ContinueSearch;
                    }
                    
                    // package found
                    var bitness = registryKey.View == RegistryView.Registry32 ? "32bit" : "64bit";
                    _logger.Log($"found by DisplayName key={registryKey.Name}, {bitness}");
                    return new SearchResult { Ok = true, Value = parameterValue };
                }) as T;
        }

        /// <summary>
        /// Callback verdict for IterateGuids: Ok false keeps the scan going, and Ok true stops it
        /// and returns Value.
        /// </summary>
        private struct SearchResult
        {
            public bool Ok { get; set; }
            public object Value { get; set; }
        }

        /// <summary>
        /// Returns the Value of the first Ok result, or null when the scan ends. An Ok result with
        /// no Value also gives null.
        /// </summary>
        private static object IterateGuids(Func<RegistryKey, SearchResult> search)
        {
            foreach (var registryView in RegistryViews)
            {
                using (var registryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                {
                    foreach (var registrationPath in RegistrationPaths)
                    {
                        using (var bundles = registryKey.OpenSubKey(registrationPath))
                        {
                            // Only names wrapped in braces, like GUID product codes, are visited.
                            // A missing Uninstall path leaves subKeys null, and that path is
                            // passed over.
                            var subKeys = bundles?.GetSubKeyNames()
                                .Where(subKeyName => subKeyName.StartsWith("{") && subKeyName.EndsWith("}"))
                                .ToArray();

                            foreach (var subKey in subKeys ?? Enumerable.Empty<string>())
                            {
                                // OpenSubKey returns null when the subkey no longer exists, which
                                // is why every callback reaches the key through ?.
                                using (var subKeyFolder = bundles?.OpenSubKey(subKey))
                                {
                                    var res = search(subKeyFolder);

                                    if (!res.Ok)
                                    {
                                        continue;
                                    }

                                    // The using blocks dispose the open keys even on this early
                                    // return.
                                    return res.Value;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }
    }
}
