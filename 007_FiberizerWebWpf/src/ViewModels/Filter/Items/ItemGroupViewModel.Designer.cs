using FiberizerWeb.ViewModels.Filter.Items;
using System;

namespace FiberizerWeb.ViewModels.Filter
{
    public class DesignTimeItemGroupViewModel : ItemGroupViewModel<StringItemViewModel>
    {
        public DesignTimeItemGroupViewModel()
        {
            if (!Caliburn.Micro.Execute.InDesignMode)
            {
                throw new InvalidOperationException("DesignTimeItemGroupViewModel is for design time only");
            }

            Description = "File name contains:";
            AddItem();
            AddItem();
        }
    }
}
