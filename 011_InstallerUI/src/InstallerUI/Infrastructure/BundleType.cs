/*
 * Bundle kinds; the Expert name is matched against installed-bundle folder names.
 */
namespace InstallerUI.Infrastructure
{
    public enum BundleType
    {
        None,
        Expert,
        Fdp,
        Fd,
        LtSync,
        Scope,
        Sorse,
    }
}
