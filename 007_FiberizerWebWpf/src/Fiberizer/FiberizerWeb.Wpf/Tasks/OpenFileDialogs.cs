using System.Collections.Generic;
using System.Linq;
using FiberizerShared;
using Microsoft.Win32;

namespace Fiberizer.Common
{
    public static class OpenFileDialogs
    {
        // The files the user picks in the open dialog (null when cancelled).
        public static IEnumerable<IFileInfo> DoOpen(string filter, bool multiselect)
        {
            var dialog = new OpenFileDialog { Filter = filter, Multiselect = multiselect };
            return dialog.ShowDialog() == true
                ? dialog.FileNames.Select(x => (IFileInfo)new FileInfoWrapper(x)).ToList()
                : null;
        }
    }
}
