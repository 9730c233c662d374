/*
 * Sets up the event table inside the document view: its item template comes from this view's
 * resources, and its items and selected row bind to the data context's EventsTable.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace FiberizerWeb.DocumentManagement.Documents
{
    public partial class DocumentView : UserControl
    {
        public DocumentView()
        {
            InitializeComponent();

            // EventTable's list (007 eventtable.xaml) names no source: its rows are the document's events and segments
            var list = ui_events.ui_eventTable;
            list.ItemTemplate = (DataTemplate)Resources["EventRow"];
            list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("EventsTable.EventsAndSegments"));
            // Two-way, so a row the user selects is written back to CurrentEventInTable.
            list.SetBinding(Selector.SelectedIndexProperty, new Binding("EventsTable.CurrentEventInTable") { Mode = BindingMode.TwoWay });
        }
    }
}
