/*
 * Code-behind that forwards the view's events to view models. Scheme-wide commands go to the
 * SchemeViewModel held in DataContext. Element commands take their view model from the DataContext
 * of the control that raised the event. Save, trace modeling, closing edit mode and adding a
 * wavelength are awaited in async void handlers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SchemeEditor.ViewModels;

namespace SchemeEditor.Views
{
    /// <summary>
    /// The scheme editor: toolbox, the scheme's elements as SchemeRenderer lays them out, and their properties.
    /// </summary>
    public partial class SchemeView : UserControl
    {
        public SchemeView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Cast on each read: a DataContext that is not a SchemeViewModel throws
        /// InvalidCastException.
        /// </summary>
        private SchemeViewModel Scheme => (SchemeViewModel)DataContext;

        /// <summary>
        /// The sender must be a FrameworkElement; the handlers then cast its DataContext to the
        /// element type they expect.
        /// </summary>
        private static object ModelOf(object sender) => ((FrameworkElement)sender).DataContext;

        /// <summary>
        /// As an async void handler, any exception from Save is rethrown on the UI synchronization
        /// context instead of being returned to a caller.
        /// </summary>
        private async void OnSave(object sender, RoutedEventArgs e) => await Scheme.Save();

        private async void OnTraceModeling(object sender, RoutedEventArgs e) => await Scheme.TraceModeling();

        private async void OnCloseEditMode(object sender, RoutedEventArgs e) => await Scheme.CloseEditMode();

        private void OnAddFirstEquipment(object sender, RoutedEventArgs e) => Scheme.AddFirstEquipment();

        private void OnInsertEquipment(object sender, RoutedEventArgs e) => ((ConnectionViewModel)ModelOf(sender)).InsertEquipment();

        private void OnSelectElement(object sender, MouseButtonEventArgs e) => Scheme.SelectedElement = (SchemeElementViewModel)ModelOf(sender);

        private void OnRemoveEquipment(object sender, RoutedEventArgs e) => Scheme.RemoveEquipment((EquipmentViewModel)ModelOf(sender));

        /// <summary>
        /// Only fibres and connectors are handled; any other DataContext does nothing. The element
        /// generates the new wavelength and the scheme adds it.
        /// </summary>
        private async void OnAddWavelength(object sender, RoutedEventArgs e)
        {
            switch (ModelOf(sender))
            {
                case FiberViewModel fiber:
                    await Scheme.AddWavelengthParametersUi(fiber, fiber.GenerateNewWavelength());
                    break;
                case ConnectorViewModel connector:
                    await Scheme.AddWavelengthParametersUi(connector, connector.GenerateNewWavelength());
                    break;
            }
        }

        /// <summary>
        /// Any other DataContext is ignored, and so is an element with no selected wavelength.
        /// </summary>
        private void OnRemoveWavelength(object sender, RoutedEventArgs e)
        {
            switch (ModelOf(sender))
            {
                case FiberViewModel fiber:
                    fiber.RemoveSelectedWavelength();
                    break;
                case ConnectorViewModel connector:
                    connector.RemoveSelectedWavelength();
                    break;
            }
        }
    }
}
