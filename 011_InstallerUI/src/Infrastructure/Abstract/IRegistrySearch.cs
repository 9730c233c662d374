/*
 * Contract for reading installed-product registrations: finding bundles by upgrade code, reading
 * named values of a bundle or a package, and getting the highest registered display version of a
 * package. RegistrySearch implements it against the Windows registry.
 */
using System;
using System.Collections.Generic;

namespace InstallerUI.Infrastructure.Abstract
{
    public interface IRegistrySearch
    {
        Dictionary<string, string> FindBundlesFromSet(string[] targetBundleUpgradeCodes, string parameterName);
        string[] GetParameterValueForBundle(string bundleUpgradeCode, params string[] parameterNames);
        string GetParameterValueForPackages(string[] packageNames, string parameterName);
        string GetParameterValueForPackage(string productCode, string displayName, string parameterName);
        string GetParameterValueForPackage(string productCode, string displayName, string displayVersion, string parameterName);
        Version GetMaxDisplayVersionForPackage(string productCode, string displayName);
    }
}
