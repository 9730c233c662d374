/*
 * Code-behind of a message box view whose hyperlinks open through the operating system.
 */
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Fiberizer.Common
{
    public partial class MyMessageBoxView : UserControl
    {
        public MyMessageBoxView()
        {
            InitializeComponent();
        }

        private void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.AbsoluteUri);
            // Stops the view itself from navigating to the link.
            e.Handled = true;
        }
    }
}
