using InstallerUI;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

// BootstrapperCore's BootstrapperApplicationFactory loads the assembly named in BootstrapperCore.config and makes the
// bootstrapper application this attribute names.
[assembly: BootstrapperApplication(typeof(CustomBootstrapperApplication))]
