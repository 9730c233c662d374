/*
 * Holds what the UI knows about one bundle package: its identity codes, display text, version,
 * current state and group. ShouldSkip starts as true until set otherwise, and the debugger shows a
 * Package by its Id.
 */
using System;
using System.Diagnostics;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUI.Infrastructure
{
    [DebuggerDisplay("{" + nameof(Id) + "}")]
    public class Package
    {
        public string ProductCode;

        public string UpgradeCode;

        public bool IsPrereq;

        public string Id { get; set; }

        public string Description { get; set; }

        public string DisplayName { get; set; }

        public string Version { get; set; }

        public bool ShouldSkip { get; set; } = true;

        public PackageState PackageState { get; set; }

        public int? GroupIndex { get; set; }
    }
}
