/*
 * Wraps OpenFileDialogs.DoOpen with three fixed filters: all supported types plus an all-files
 * option, xlsx report templates, and sor traces.
 */
using System.Collections.Generic;
using Fiberizer.Common;
using FiberizerShared;

namespace FiberizerWeb.Tasks
{
    public static class OpenFileDialogsEx
    {
        public static IEnumerable<IFileInfo> OpenAll()
        {
            // Filter entries are description|pattern pairs joined by "|", so this dialog offers
            // two choices.
            return OpenFileDialogs.DoOpen("Fiberizer Files (.sor;.pdf;.oxscheme;.jpg;.oxlts;.oxscout;.lmap)|*.sor;*.pdf;*.oxscheme;*.jpg;*.oxlts;*.oxscout;*.lmap|All Files (*.*)|*.*", true);
        }

        public static IEnumerable<IFileInfo> OpenReport()
        {
            return OpenFileDialogs.DoOpen("Fiberizer Report Templates (.xlsx)|*.xlsx", true);
        }

        public static IEnumerable<IFileInfo> OpenSor()
        {
            return OpenFileDialogs.DoOpen("Fiberizer trace(.sor)|*.sor", true);
        }
    }
}
