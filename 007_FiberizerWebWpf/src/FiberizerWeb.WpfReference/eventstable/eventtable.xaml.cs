/*
 * A user control that lets a context menu open only while the DocumentViewModel in the sender's
 * Tag is editing.
 */
using System.Windows;
using System.Windows.Controls;
using FiberizerWeb.DocumentManagement.Documents;

namespace 
    Brasazo.SorExaminer.EventsTable 
    {
    public partial class EventTable : UserControl
    {
        public EventTable()
        {
            InitializeComponent();
        }

        private void FrameworkElement_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var sorViewModel = (DocumentViewModel)((FrameworkElement)sender).Tag;
            // Setting Handled to true cancels the opening, so the menu is suppressed whenever
            // IsEditing is false.
            e.Handled = !sorViewModel.IsEditing;
        }
    }
}
