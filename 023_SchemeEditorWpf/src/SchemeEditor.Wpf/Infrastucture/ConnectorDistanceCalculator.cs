/*
 * Recomputes every connector's Distance whenever the scheme's topology changes or a fibre's Length
 * changes. Each topology change attaches the length handler to every fibre in Equipment and then
 * recalculates. A distance comes from walking the IncomingEquipment links up to the root from both
 * the connector and the origin. The fibre lengths on only one of the two paths are summed.
 */
namespace SchemeEditor.Infrastucture
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using SchemeEditor.ViewModels;

    /// <summary>
    /// Keeps each connector's Distance: the length of the fibres between it and the OTDR (the root equipment when there is no OTDR).
    /// </summary>
    internal class ConnectorDistanceCalculator
    {
        private readonly SchemeViewModel _schemeViewModel;

        public ConnectorDistanceCalculator(SchemeViewModel schemeViewModel)
        {
            if (schemeViewModel == null)
            {
                throw new ArgumentNullException();
            }

            _schemeViewModel = schemeViewModel;
            _schemeViewModel.TopologyChanged += OnSchemeTopologyChanged;
        }

        private void OnSchemeTopologyChanged(object sender, EventArgs e)
        {
            foreach (var fiber in _schemeViewModel.Equipment.OfType<FiberViewModel>())
            {
                // Removing the handler before adding it keeps exactly one handler per fibre across
                // repeated topology changes, so one length edit runs Calculate once.
                fiber.PropertyChanged -= OnFiberPropertyChanged;
                fiber.PropertyChanged += OnFiberPropertyChanged;
            }

            Calculate();
        }

        private void OnFiberPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FiberViewModel.Length))
            {
                Calculate();
            }
        }

        private void Calculate()
        {
            var origin = _schemeViewModel.Equipment.OfType<OtdrViewModel>().FirstOrDefault() ?? _schemeViewModel.RootEquipment;
            var originPath = GetPathFromRoot(origin);
            foreach (var connector in _schemeViewModel.Equipment.OfType<ConnectorViewModel>())
            {
                // Example: root R, fibre A of length 5, connector C1, fibre B of length 3,
                // connector C2, with R as origin. C2's path [C2, B, C1, A, R] minus [R] leaves
                // fibres B and A, giving 3 + 5 = 8. The origin itself gets 0.
                var path = GetPathFromRoot(connector);
                // The equipment between the two lies on exactly one of the paths from the root.
                connector.Distance = path.Except(originPath).Concat(originPath.Except(path))
                    .OfType<FiberViewModel>()
                    .Sum(f => f.Length);
            }
        }

        /// <summary>
        /// Returns the element first, then each IncomingEquipment up to the element whose
        /// IncomingEquipment is null. A null argument gives an empty list.
        /// </summary>
        private static List<EquipmentViewModel> GetPathFromRoot(EquipmentViewModel equipment)
        {
            var path = new List<EquipmentViewModel>();
            for (; equipment != null; equipment = equipment.IncomingEquipment)
            {
                path.Add(equipment);
            }

            return path;
        }
    }
}
