/*
 * Five install actions: remove, install, update, downgrade, or skip.
 */
namespace InstallerUI.ViewModels
{
    public enum InstallOption
    {
        Remove,
        Install,
        Update,
        Downgrade,
        Skip
    }
}
