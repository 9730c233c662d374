// Stands in for ComponentOne C1.WPF: C1ComboBox (LocEnumEditor derives from it) and C1DropDown (CollectionOperationsControl.xaml),
// plain WPF controls that draw nothing of their own.
using System;
using System.Windows.Controls;

namespace C1.WPF
{
    public class C1ComboBox : ComboBox
    {
        public event EventHandler SelectedItemChanged;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectedItemChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class C1DropDown : HeaderedContentControl
    {
    }
}
