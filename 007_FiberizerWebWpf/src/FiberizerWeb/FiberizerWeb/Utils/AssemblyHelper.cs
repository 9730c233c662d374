using System;

namespace FiberizerWeb.Utils
{
    public static class AssemblyHelper
    {
        /// <summary>
        /// The version of the program (its assembly).
        /// </summary>
        public static Version GetCurrentVersion()
        {
            // Reads the version of the assembly that holds AssemblyHelper, not the entry assembly.
            return typeof(AssemblyHelper).Assembly.GetName().Version;
        }
    }
}
