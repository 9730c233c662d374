/*
 * Dialog whose checkable tags are supplied by the caller through Items, with OK enabled from
 * construction.
 */
using Caliburn.Micro;
using Fiberizer.Common;
using FiberizerWeb.ViewModels.MoveDialog;
using System.Collections.Generic;

namespace FiberizerWeb.ViewModels.Filter
{
    public class SelectTagsDialogViewModel : ScreenDialogViewModel
    {
        public SelectTagsDialogViewModel()
        {
            CanOk = true;
        }

        public IEnumerable<CheckableTagViewModel> Items { get; set; }
    }
}
