/*
 * Loads its XAML layout and exposes a string DisplayName dependency property, so XAML can bind or
 * style the shown name.
 */
namespace FiberizerWeb.Views
{
    public partial class NoNameUserControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Registered with a null default and no change callback, so setting it only stores the
        /// value.
        /// </summary>
        public static readonly System.Windows.DependencyProperty DisplayNameProperty = System.Windows.DependencyProperty.Register(nameof (DisplayName), typeof (string), typeof (NoNameUserControl), new System.Windows.PropertyMetadata((object) null));

        /// <summary>
        /// Bindings and XAML call SetValue directly, so extra logic here would not run.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return (string)this.GetValue(DisplayNameProperty);
            }
            set
            {
                this.SetValue(DisplayNameProperty, (object)value);
            }
        }

        public NoNameUserControl()
        {
            this.InitializeComponent();
        }
    }
}
