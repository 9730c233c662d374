/*
 * Shows a glyph for an event status by taking the DataTemplate in the control's own resources
 * whose key is the status name. The Status dependency property's change callback and the
 * constructor both go through SetGlyph. That sets the glyph once for the default Unknown value and
 * again after every change.
 */
using Brasazo.SorExaminer.DomainModel.Sor;
using Status = Brasazo.SorExaminer.DomainModel.Sor.EventStatus;

namespace Brasazo.SorExaminer.EventsTable
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    ///     Interaction logic for EventGlyphControl.xaml
    /// </summary>
    public partial class EventGlyphControl : UserControl
    {
        public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register("Status", typeof(Status), typeof(EventGlyphControl),
                new PropertyMetadata(Status.Unknown, OnStatusChanged));

        private static void OnStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((EventGlyphControl) d).OnStatusChanged((Status) e.OldValue, (Status) e.NewValue);
        }

        private void OnStatusChanged(Status oldValue, Status newValue)
        {
            SetGlyph(newValue);
        }

        public Status Status
        {
            get => (Status) GetValue(StatusProperty);
            set => SetValue(StatusProperty, value);
        }

        public EventGlyphControl()
        {
            InitializeComponent();
            SetGlyph(Status);
        }

        private void SetGlyph(Status value)
        {
            // The key is the enum member's name, so Status.Unknown looks up "Unknown". If no
            // DataTemplate is stored under that key, the cast gives null and the content shows no
            // template.
            ui_content.ContentTemplate = this.Resources[value.ToString()] as DataTemplate;
        }
    }
}
