/*
 * A WPF user control with two string dependency properties for checked-state and unchecked-state
 * text, both null by default; the constructor loads the control's markup.
 */
using System.Windows;
using System.Windows.Controls;
namespace AbstractUi.Wpf.Controls
{
    public partial class ShowDetails : UserControl
    {
        /// <summary>
        /// The registered name must match the wrapper property's name so XAML and bindings can
        /// resolve it.
        /// </summary>
        public static readonly DependencyProperty UnCheckedStateTextProperty =
            DependencyProperty.Register("UnCheckedStateText", typeof (string), typeof (ShowDetails),
                new PropertyMetadata(default(string)));

        /// <summary>
        /// Bindings and styles skip this wrapper and call GetValue and SetValue directly, so logic
        /// added here would not run for them.
        /// </summary>
        public string UnCheckedStateText
        {
            get { return (string) GetValue(UnCheckedStateTextProperty); }
            set { SetValue(UnCheckedStateTextProperty, value); }
        }

        public static readonly DependencyProperty CheckedStateTextProperty =
            DependencyProperty.Register("CheckedStateText", typeof (string), typeof (ShowDetails),
                new PropertyMetadata(default(string)));

        public string CheckedStateText
        {
            get { return (string) GetValue(CheckedStateTextProperty); }
            set { SetValue(CheckedStateTextProperty, value); }
        }


        public ShowDetails()
        {
            // Builds the child elements from the paired XAML.
            InitializeComponent();
        }
    }
}
