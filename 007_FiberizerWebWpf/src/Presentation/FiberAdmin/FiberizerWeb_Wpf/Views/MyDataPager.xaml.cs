/*
 * Loads its XAML layout and passes key-down and key-up events from the page-index input unchanged
 * to the shared ShortcutController, which does all the key handling.
 */
namespace FiberizerWeb.Views
{
    public partial class MyDataPager : System.Windows.Controls.UserControl
    {
        public MyDataPager()
        {
            this.InitializeComponent();
        }

        private void PageIndex_OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            FiberizerWeb.Shared.ShortcutController.OnKeyDown(sender, e);
        }

        private void PageIndex_OnKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            FiberizerWeb.Shared.ShortcutController.OnKeyUp(sender, e);
        }
    }
}
