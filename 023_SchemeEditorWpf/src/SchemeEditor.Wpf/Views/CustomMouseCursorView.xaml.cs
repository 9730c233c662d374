/*
 * Shows a cursor visual chosen by Source: on each change, and once at construction, it finds a
 * DataTemplate in its own resources keyed by the tool's string form and applies it to the inner
 * content.
 */
using System.Windows;
using System.Windows.Controls;
using SchemeEditor.Infrastucture;

namespace SchemeEditor.Views
{
    public partial class CustomMouseCursorView : UserControl
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register(nameof(Source), typeof(ToolboxItem), typeof(CustomMouseCursorView),
                new PropertyMetadata(ToolboxItem.NoTool, OnSourceChanged));

        public CustomMouseCursorView()
        {
            InitializeComponent();
            // Needed because the change callback does not fire for the default NoTool value.
            SetSource(Source);
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CustomMouseCursorView) d).SetSource((ToolboxItem) e.NewValue);
        }

        public ToolboxItem Source
        {
            get => (ToolboxItem) GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        private void SetSource(ToolboxItem newValue)
        {
            // A missing key or non-template entry yields null, leaving no template applied.
            var dataTemplate = Resources[newValue.ToString()] as DataTemplate;
            _content.ContentTemplate = dataTemplate;
        }
    }
}
