/*
 * Returns the version of the assembly holding this class, as text.
 */
namespace Fiberizer.Common
{
    public static class VersionHelper
    {
        public static string GetVersion() => typeof(VersionHelper).Assembly.GetName().Version.ToString();
    }
}
