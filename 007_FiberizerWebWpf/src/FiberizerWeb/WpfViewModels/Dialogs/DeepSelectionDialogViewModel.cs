/*
 * Carries a caller-supplied set of checkable tag items, and OK is enabled from construction.
 */
using System.Collections.Generic;
using FiberizerWeb.ViewModels.MoveDialog;
using Fiberizer.Common;

namespace FiberizerWeb.ViewModels.Dialogs
{
    public class DeepSelectionDialogViewModel :ScreenDialogViewModel
    {
        public DeepSelectionDialogViewModel()
        {
            CanOk = true;
        }

        public IEnumerable<CheckableTagViewModel> Items { get; set; }
    }
}
