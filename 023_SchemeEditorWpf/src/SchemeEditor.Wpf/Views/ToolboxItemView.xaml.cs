/*
 * Shows a toolbox item by looking up a DataTemplate in this control's resources under the item's
 * ToString() text and applying it to the inner content control. The Source dependency property
 * defaults to NoTool and repeats the lookup on every change.
 */
using SchemeEditor.Infrastucture;
using System.Windows;
using System.Windows.Controls;

namespace SchemeEditor.Views
{
    /// <summary>
    /// Interaction logic for ToolboxItemView.xaml
    /// </summary>
    public partial class ToolboxItemView : UserControl
    {
        public ToolboxItemView()
        {
            InitializeComponent();
            // The change callback does not fire for the default value, so the constructor applies
            // the template for NoTool itself.
            SetSource(Source);
        }


        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var toolboxItemView = (ToolboxItemView)d;

            toolboxItemView.SetSource((ToolboxItem)e.NewValue);
        }

        public static readonly DependencyProperty ToolboxItemProperty =
            DependencyProperty.Register("Source", typeof(ToolboxItem), typeof(ToolboxItemView), new PropertyMetadata(ToolboxItem.NoTool, OnSourceChanged));

        public ToolboxItem Source
        {
            get { return (ToolboxItem) GetValue(ToolboxItemProperty); }
            set { SetValue(ToolboxItemProperty, value); }
        }

        private void SetSource(ToolboxItem newValue)
        {
            // A missing key yields a null template, which clears the displayed content.
            var template = Resources[newValue.ToString()] as DataTemplate;
            _content.ContentTemplate = template;
        }
    }
}
