/*
 * Two name checks for dialogs: each returns true when the name passes, and on failure sets
 * ErrorMessage to a localized text with the name and returns false.
 */
using System;
using System.IO;
using System.Linq;
using InventoryProj.Common.PCL.Utils;
using Languages;

namespace FiberizerWeb.ViewModels.Dialogs
{
    public partial class NameProhibitedOnWindowsRule
    {
        // Windows reserves the device names, with or without an extension.
        public bool IsTrueFor(string name)
        {
            // The name is trimmed and its extension stripped, so " report.txt " is checked as
            // "report".
            var baseName = Path.GetFileNameWithoutExtension(name.Trim());
            if (ProhibitedNames.Contains(baseName, StringComparer.OrdinalIgnoreCase))
            {
                ErrorMessage = string.Format(Strings.IDS_X_is_reserved_on_Win, baseName);
                return false;
            }

            return true;
        }
    }

    public partial class NameAlreadyUsedRule
    {
        public bool IsTrueFor(string name)
        {
            // IsNameUsed decides the match, and the message shows the name untrimmed.
            if (name.IsNameUsed(AlreadyUsedNames))
            {
                ErrorMessage = string.Format(Strings.IDS_X_name_is_already_used, name);
                return false;
            }

            return true;
        }
    }
}
