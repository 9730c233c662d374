/*
 * Gives the designer a removable text-item view model that has no parent group. Constructing it
 * outside design mode throws InvalidOperationException.
 */
using Caliburn.Micro;
using System;

namespace FiberizerWeb.ViewModels.Filter.Items
{
    public class DesignTimeRemovableItemViewModel : RemovableItemViewModel<StringItemViewModel>
    {
        public DesignTimeRemovableItemViewModel() : base(null, new StringItemViewModel())
        {
            if (!Execute.InDesignMode)
                throw new InvalidOperationException("DesignTimeRemovableItemViewModel class is for design mode only");
        }
    }
}
