/*
 * Drives the scheme editor's view models as the UI would. Equipment is inserted from the toolbox
 * at open ports, validation is raised through the topology event, and derived values are checked:
 * distance, splice, default port share and drawn width. The built line is then mapped to the V2
 * element model and round-tripped through XML. Two smaller tests start from the provider's test
 * scheme, which holds one OTDR, one fibre and one connector. They check that a second OTDR
 * invalidates both OTDRs and that removing the fibre joins the OTDR straight to the connector,
 * which is then invalid.
 */
using System;
using System.Linq;
using SchemeEditor.Infrastucture;
using SchemeEditor.Infrastucture.Mapping;
using SchemeEditor.ViewModels;
using SchemeEditorShared.V2;
using Xunit;

namespace Fiberizer.Tests.SchemeEditor
{
    public class SchemeEditorTests
    {
        // Inserts the toolbox item at the first open port of the equipment, as a click on that connection does.
        private static EquipmentViewModel Append(SchemeViewModel scheme, ToolboxItem item, EquipmentViewModel after)
        {
            // The inserted equipment's type comes from the toolbox selection, so it must be set
            // before the insert.
            scheme.Toolbox.SelectedItem = item;
            // First throws if the equipment has no unconnected outgoing port, so every call needs
            // one open port on the previous item.
            return scheme.InsertEquipmentBefore(after.OutgoingConnections.First(c => c.Destination == null));
        }

        // Like the host after loading: topology events on (the host's dispatcher-throttled path is left out) and raised once.
        private static void Validate(SchemeViewModel scheme)
        {
            scheme.SkipTopologyChangedEvent = false;
            scheme.RaiseTopologyChangedEvent();
        }

        [Fact]
        public void Line_built_in_the_editor_validates_and_maps_to_a_V2_scheme_and_back()
        {
            var scheme = new SchemeViewModel { Name = "Line" };
            scheme.Toolbox.SelectedItem = ToolboxItem.Otdr;
            // AddFirstEquipment also reads the toolbox selection, so the cast holds only because
            // Otdr was selected on the previous line.
            var otdr = (OtdrViewModel)scheme.AddFirstEquipment();
            var fiber = (FiberViewModel)Append(scheme, ToolboxItem.Fiber, otdr);
            // Parameters follow this wavelength order: index 0 is 1310 and index 1 is 1550, as the
            // V2 lookup by 1550 later confirms.
            fiber.AddWavelengthParameters(new[] { 1310.0, 1550.0 });
            // The length is set through its string view model, as typed input would be, and shows
            // up as the connector's distance of 2.5.
            fiber.LengthViewModel.StringValue = "2.5";
            fiber.Parameters[1].Attenuation = 0.19;
            var connector = (ConnectorViewModel)Append(scheme, ToolboxItem.Connector, fiber);
            connector.Name = "C1";
            connector.Parameters[1].Reflectance = -45;
            Assert.Throws<System.ComponentModel.DataAnnotations.ValidationException>(() => connector.Parameters[0].Reflectance = -5); // refused: none is set
            connector.Parameters[1].ExcessLoss = 0.3;
            // With two output ports, setting port 0 to 60 leaves port 1 on its default share.
            connector.NumberOfOutputPortsViewModel.StringValue = "2";
            connector.Parameters[1].PortParameters[0].Percentage = 60;
            var lastFiber = (FiberViewModel)Append(scheme, ToolboxItem.Fiber, connector);
            Validate(scheme);

            Assert.True(otdr.IsValid);
            Assert.All(scheme.Connections, c => Assert.True(c.IsValid));
            Assert.Equal(new[] { 1310.0, 1550.0 }, lastFiber.Wavelengths);
            Assert.Equal(2.5, connector.Distance);
            // 10·log10(2) ≈ 3.01030, plus the 0.3 excess loss gives 3.31030 after rounding to five
            // places.
            var splice = Math.Round(10 * Math.Log10(2) + 0.3, 5); // 10 log N + excess loss - 5 log (busy ports)
            Assert.Equal(splice, connector.Parameters[1].Splice);
            Assert.Equal(40, connector.Parameters[1].PortParameters[1].Percentage); // the default port gets the rest
            Assert.Equal(2 * fiber.Width, lastFiber.Width); // the longest fibre is drawn twice as wide

            var v2 = ViewModelMapper.FromViewModel(scheme);
            Assert.Equal(new[] { "Otdr", "Fiber", "Connector", "Fiber" }, v2.Elements.Select(e => e.GetType().Name));
            // Connections are encoded as from>to. Only the connector's outgoing link carries an
            // output port (0), and the others have none.
            Assert.Equal(new[] { "0>1", "1>2", "2:0>3" }, v2.Connections.Select(c => c.FromElement + (c.OutputPort == null ? "" : ":" + c.OutputPort) + ">" + c.ToElement));
            var v2Connector = ((Connector)v2.Elements[2]).Parameters[WavelengthRange.NewExact(1550)];
            // A reflectance of -45 dB maps to a return loss of 45.
            Assert.Equal(45, v2Connector.ReturnLoss);
            // The 60 % port becomes a ratio of 0.6, and the default port maps to null.
            Assert.Equal(new double?[] { 0.6, null }, v2Connector.CouplingRatios);

            var loaded = SchemeViewModelProvider.FromXmlString(SchemeViewModelProvider.ToXmlString(scheme));
            Assert.Equal("Line", loaded.Name);
            // A freshly loaded scheme starts clean, so the later edit alone sets IsDirty.
            Assert.False(loaded.IsDirty);
            var equipment = loaded.Equipment.ToList();
            Assert.Equal(new[] { "OtdrViewModel", "FiberViewModel", "ConnectorViewModel", "FiberViewModel" }, equipment.Select(e => e.GetType().Name));
            // Each of the first three items has exactly one downstream item, the next in the list,
            // so the chain's order survives loading.
            Assert.Equal(equipment.Skip(1), equipment.Take(3).Select(e => e.OutgoingEquipments.Single()));
            Assert.True(((OtdrViewModel)equipment[0]).IsValid);
            var loadedFiber = (FiberViewModel)equipment[1];
            Assert.Equal(2.5, loadedFiber.Length);
            Assert.Equal(new[] { 1310.0, 1550.0 }, loadedFiber.Wavelengths);
            Assert.Equal(0.19, loadedFiber.Parameters[1].Attenuation);
            Assert.Equal(0.3, loadedFiber.Parameters[0].Attenuation); // 1310 default
            var loadedConnector = (ConnectorViewModel)equipment[2];
            Assert.Equal("C1", loadedConnector.Name);
            Assert.Equal(2, loadedConnector.NumberOfOutputPorts);
            Assert.Null(loadedConnector.Parameters[0].Reflectance);
            Assert.Equal(-45, loadedConnector.Parameters[1].Reflectance);
            Assert.Equal(splice, loadedConnector.Parameters[1].Splice);
            Assert.Equal(new[] { 60.0, 40.0 }, loadedConnector.Parameters[1].PortParameters.Select(p => p.Percentage));
            Assert.True(loadedConnector.Parameters[1].PortParameters[1].IsDefaultPercentage);
            Assert.Equal(2.5, loadedConnector.Distance);
            // The last fibre's length is never set here, so 10 is the length it gets by default,
            // which also makes it twice as wide as the 2.5 fibre.
            Assert.Equal(10, ((FiberViewModel)equipment[3]).Length);

            loadedFiber.Length = 3;
            Assert.True(loaded.IsDirty);
            // Editing the fibre length recomputes the downstream connector's distance.
            Assert.Equal(3, loadedConnector.Distance);
        }

        [Fact]
        public void A_second_OTDR_fails_validation()
        {
            var scheme = SchemeViewModelProvider.CreateTestScheme();
            var connector = scheme.Equipment.OfType<ConnectorViewModel>().Single();
            // A new default OTDR is attached to the connector's output port 0, so the scheme now
            // holds two.
            OtdrViewModel.CreateDefault(scheme).IncomingConnection.ConnectToSource(connector, 0);
            Validate(scheme);

            // Both OTDRs fail, not only the one added.
            Assert.Equal(2, scheme.Equipment.OfType<OtdrViewModel>().Count(o => !o.IsValid));
        }

        [Fact]
        public void Removing_the_fibre_joins_its_neighbours_and_an_OTDR_must_face_a_fibre()
        {
            var scheme = SchemeViewModelProvider.CreateTestScheme();
            var otdr = scheme.Equipment.OfType<OtdrViewModel>().Single();
            var connector = scheme.Equipment.OfType<ConnectorViewModel>().Single();
            scheme.RemoveEquipment(scheme.Equipment.OfType<FiberViewModel>().Single());
            Validate(scheme);

            // The test scheme's three items drop to two once the fibre is removed.
            Assert.Equal(2, scheme.Equipment.Count());
            Assert.Same(connector, otdr.OutgoingEquipments.Single());
            Assert.False(connector.IncomingConnection.IsValid);
        }
    }
}
