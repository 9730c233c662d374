/*
 * Holds the editor's current scheme view model and converts schemes to and from XML through the
 * shared Serializer and ViewModelMapper. Static standard fiber and connector lists, once assigned,
 * produce sorted type-name lists ending in "Custom". Those lists are pushed onto fiber and
 * connector view models when a test scheme is built or a scheme is deserialized. Load and Save
 * wrap the string conversions in file dialogs, and Load replaces SchemeViewModel, which raises
 * property-change notification.
 */
namespace SchemeEditor.Infrastucture
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Caliburn.Micro;
    using Microsoft.Win32;
    using SchemeEditor.Infrastucture.Mapping;
    using SchemeEditor.ViewModels;
    using SchemeEditorShared.Serialization;
    using SchemeEditorShared.V2;

    public class SchemeViewModelProvider : PropertyChangedBase
    {
        private SchemeViewModel _schemeViewModel;
        /// <summary>
        /// Null until the matching setter runs; the initial empty lists below do not produce these.
        /// </summary>
        private static List<string> _standardFiberTypes;
        private static List<string> _standardConnectorTypes;
        private static List<Connector> _standardConnectors = new List<Connector>();
        private static List<Fiber> _standardFibers = new List<Fiber>();

        public SchemeViewModel SchemeViewModel
        {
            get { return _schemeViewModel; }
            set
            {
                // Reference comparison: assigning the same instance raises no notification.
                if (_schemeViewModel == value)
                {
                    return;
                }

                _schemeViewModel = value;
                NotifyOfPropertyChange(() => SchemeViewModel);
            }
        }

        public static SchemeViewModel CreateTestScheme()
        {
            var scheme = new SchemeViewModel();
            CreateTestTopology(scheme);
            return scheme;
        }

        internal static void CreateTestTopology(SchemeViewModel scheme)
        {
            var fiber = FiberViewModel.CreateDefault(scheme);
            SetFiberTypes(fiber);
            fiber.SelectedType = "Corning® SMF-28e+";

            var connector = ConnectorViewModel.CreateDefault(scheme);
            SetConnectorTypes(connector);
            connector.SelectedType = "UPC SM";

            // Builds the chain OTDR to fiber to connector.
            fiber.IncomingConnection.ConnectToSource(OtdrViewModel.CreateDefault(scheme), null);
            connector.IncomingConnection.ConnectToSource(fiber, null);

            // Cleared last so that building the topology does not mark the new scheme as having
            // unsaved changes.
            scheme.IsDirty = false;
        }

        public void SetDefaultSchemeViewModel()
        {
            var scheme = CreateTestScheme();
            SchemeViewModel = scheme;
        }

        public static List<Connector> StandardConnectors
        {
            get { return _standardConnectors; }
            set
            {
                // The types list is rebuilt only for a different list instance, so adding to the
                // current list in place and reassigning it leaves the types unchanged.
                if (_standardConnectors == value)
                {
                    return;
                }

                _standardConnectors = value;
                // Example: connector types "UPC SM" and "APC SM" become ["APC SM", "UPC SM",
                // "Custom"].
                _standardConnectorTypes = _standardConnectors
                    .Select(x => x.SelectedType)
                    .OrderBy(x => x)
                    .Concat(new[] { "Custom" })
                    .ToList();
            }
        }

        public static List<Fiber> StandardFibers
        {
            get { return _standardFibers; }
            set
            {
                if (_standardFibers == value)
                {
                    return;
                }

                _standardFibers = value;
                _standardFiberTypes = _standardFibers
                    .Select(x => x.SelectedType)
                    .OrderBy(x => x)
                    .Concat(new[] { "Custom" })
                    .ToList();
            }
        }

        public static void SetFiberTypes(FiberViewModel fiberVm)
        {
            // Every fiber receives the same list instance; before StandardFibers is assigned, this
            // is null.
            fiberVm.Types = _standardFiberTypes;
        }

        public static void SetConnectorTypes(ConnectorViewModel connectorVm)
        {
            // Until StandardConnectors is assigned, the connector keeps whatever Types it already
            // had.
            if (_standardConnectorTypes == null)
            {
                return;
            }

            // Each call creates new, all-enabled entries, so connectors do not share entry
            // objects.
            connectorVm.Types = _standardConnectorTypes
                .Select(x => new ConnectorTypeViewModel { Name = x, IsEnabled = true })
                .ToList();
        }

        private static void SetElementTypes(SchemeViewModel schemeVm)
        {
            // Walks all equipment in the scheme and reattaches the current standard type lists to
            // every fiber and connector.
            foreach (var fiber in schemeVm.Equipment.OfType<FiberViewModel>())
            {
                SetFiberTypes(fiber);
            }

            foreach (var connector in schemeVm.Equipment.OfType<ConnectorViewModel>())
            {
                SetConnectorTypes(connector);
            }
        }

        public static SchemeViewModel FromXmlString(string xml)
        {
            var scheme = ViewModelMapper.ToViewModel(Serializer.FromXmlString(xml));
            // Type lists come from the static standard lists, not from the XML, so they are
            // attached after mapping.
            SetElementTypes(scheme);
            return scheme;
        }

        public static string ToXmlString(SchemeViewModel vm)
        {
            return Serializer.ToXmlString(ViewModelMapper.FromViewModel(vm));
        }

        public static SchemeViewModel FromXmlBytes(byte[] xml)
        {
            var scheme = ViewModelMapper.ToViewModel(Serializer.FromXmlBytes(xml));
            SetElementTypes(scheme);
            return scheme;
        }

        public static byte[] ToXmlBytes(SchemeViewModel vm)
        {
            return Serializer.ToXmlBytes(ViewModelMapper.FromViewModel(vm));
        }

        public void Load()
        {
            var dialog = new OpenFileDialog { Filter = "Brasazo Scheme Files | *.oxscheme" };
            // ShowDialog returns a nullable bool; both false and null count as cancel and leave
            // the current scheme untouched.
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            string xml;
            using (var stream = dialog.OpenFile())
            using (var reader = new StreamReader(stream))
            {
                xml = reader.ReadToEnd();
            }

            // Assigning through the property notifies bound views of the new scheme.
            SchemeViewModel = FromXmlString(xml);
        }

        public void Save()
        {
            // The scheme is serialized before the dialog opens; if the user cancels, that XML is
            // discarded.
            var xml = ToXmlString(SchemeViewModel);
            var dialog = new SaveFileDialog { Filter = "Brasazo Scheme Files | *.oxscheme", DefaultExt = "oxscheme" };
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            using (var stream = dialog.OpenFile())
            using (var writer = new StreamWriter(stream))
            {
                writer.Write(xml);
            }
        }
    }
}
