// Stands in for ComponentOne C1.WPF.FlexGrid: C1FlexGrid as 007 OpticalTesterView(.xaml) uses it, a WPF DataGrid that
// raises ItemsSourceChanged when its ItemsSource changes.
using System;
using System.Collections;
using System.Windows.Controls;

namespace C1.WPF.FlexGrid
{
    public class C1FlexGrid : DataGrid
    {
        public event EventHandler ItemsSourceChanged;

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            ItemsSourceChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
