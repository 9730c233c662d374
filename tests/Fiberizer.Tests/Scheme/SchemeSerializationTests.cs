/*
 * Checks that a scheme keeps its content when it is saved and loaded as V2 XML, when it is
 * converted to V1 and read back through the V2 reader, when a V2 string starts with an XML
 * declaration, and when a hand-written V1 document is read. A single builder makes an OTDR, fiber
 * and connector line for these checks. AssertSameLine holds the checks every path must pass, so
 * the V2 and upgraded results are judged by the same rules.
 */
using System.Collections.Generic;
using System.Linq;
using SchemeEditorShared.Conversion;
using SchemeEditorShared.Serialization;
using SchemeEditorShared.V2;
using Xunit;

namespace Fiberizer.Tests.Scheme
{
    public class SchemeSerializationTests
    {
        /// <summary>
        /// Ids 0, 1 and 2 match the order of the elements in the list, and the two connections
        /// refer to elements by these ids.
        /// </summary>
        private static SchemeEditorShared.V2.Scheme OtdrFiberConnector()
        {
            var fiber = new Fiber { Id = 1, Name = "F1", Length = 12.5 };
            fiber.AddParameters(new Dictionary<WavelengthRange, Fiber.WavelengthParameters>
            {
                [WavelengthRange.NewExact(1550)] = new Fiber.WavelengthParameters { Attenuation = 0.19, BackscatterCoefficient = -81, RefractiveIndex = 1.468 }
            });
            var connector = new Connector { Id = 2, Name = "C1" };
            // The object returned for the new 1550 nm range is the one the connector keeps, so
            // setting ExcessLoss and ReturnLoss on it afterwards is what the round trip later
            // reads back as 0.3.
            var parameters = connector.AddSupportedWavelengthRange(WavelengthRange.NewExact(1550));
            parameters.ExcessLoss = 0.3;
            parameters.ReturnLoss = 45;
            return new SchemeEditorShared.V2.Scheme
            {
                Name = "Line",
                MeasurementParameters = new MeasurementParameters { Wavelength = 1550, PulseWidth = 100, AveragingTime = System.TimeSpan.FromSeconds(15) },
                Elements = new List<SchemeElement> { new Otdr { Id = 0, Name = "OTDR" }, fiber, connector },
                Connections = new List<SchemeConnection>
                {
                    new SchemeConnection { FromElement = 0, ToElement = 1 },
                    new SchemeConnection { FromElement = 1, ToElement = 2 }
                }
            };
        }

        /// <summary>
        /// Checks only the element type order, the fiber's length and 1550 nm attenuation, and the
        /// connections. Each connection becomes a "from&gt;to" string such as "0&gt;1", so one
        /// comparison covers order, direction and both ends.
        /// </summary>
        private static void AssertSameLine(SchemeEditorShared.V2.Scheme scheme)
        {
            Assert.Equal(new[] { "Otdr", "Fiber", "Connector" }, scheme.Elements.Select(e => e.GetType().Name));
            var fiber = scheme.Elements.OfType<Fiber>().Single();
            Assert.Equal(12.5, fiber.Length);
            // The lookup uses a freshly made NewExact(1550) key and passes only if it finds the
            // entry stored under an equal range.
            Assert.Equal(0.19, fiber.Parameters[WavelengthRange.NewExact(1550)].Attenuation);
            Assert.Equal(new[] { "0>1", "1>2" }, scheme.Connections.Select(c => c.FromElement + ">" + c.ToElement));
        }

        [Fact]
        public void V2_scheme_round_trips_and_converts_to_V1_and_back()
        {
            var loaded = Serializer.FromXmlString(Serializer.ToXmlString(OtdrFiberConnector()));
            AssertSameLine(loaded);
            // Single throws unless the connector holds exactly one wavelength entry after the
            // round trip.
            Assert.Equal(0.3, loaded.Elements.OfType<Connector>().Single().Parameters.Single().Value.ExcessLoss);

            var v1 = V2ToV1.Convert(loaded);
            var v1Bytes = SchemeEditorShared.V1.Serialization.Serializer.ToXmlBytes(v1);

            // The V1 bytes go to the V2 Serializer, which must recognise the older format and
            // upgrade it. The PulseWidth check shows that the measurement parameters survive the
            // trip through V1.
            var upgraded = Serializer.FromXmlBytes(v1Bytes);
            AssertSameLine(upgraded);
            Assert.Equal(100, upgraded.MeasurementParameters.PulseWidth);
        }

        [Fact]
        public void V2_string_with_an_xml_declaration_is_read_as_V2()
        {
            // With a declaration and CRLF ahead of the root element, the reader must still treat
            // the text as V2.
            var xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" + Serializer.ToXmlString(OtdrFiberConnector());

            AssertSameLine(Serializer.FromXmlString(xml));
        }

        /// <summary>
        /// V1 keeps topology as a map from an element id to the ids on its port (0 to 1, 1 to 2).
        /// It keeps measurement settings on the Otdr element and stores per-wavelength fiber data
        /// in different fields.
        /// </summary>
        internal const string V1 = @"<?xml version=""1.0"" encoding=""utf-8""?>
<Scheme xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <SchemeName>Old</SchemeName>
  <GraphTopology>
    <Item><Key><int>0</int></Key><Value><ArrayOfElementOnPort><ElementOnPort><Id>1</Id></ElementOnPort></ArrayOfElementOnPort></Value></Item>
    <Item><Key><int>1</int></Key><Value><ArrayOfElementOnPort><ElementOnPort><Id>2</Id></ElementOnPort></ArrayOfElementOnPort></Value></Item>
  </GraphTopology>
  <Elements>
    <SchemeElement xsi:type=""Otdr""><Id>0</Id><ActiveWavelength>1550</ActiveWavelength><PulseWidth>100</PulseWidth><DistanceRange>20</DistanceRange><SamplingResolution>1</SamplingResolution><AveragingTime>00:00:15</AveragingTime><MeasurementParametersAreEnabled>true</MeasurementParametersAreEnabled></SchemeElement>
    <SchemeElement xsi:type=""Fiber""><Id>1</Id><Length>12.5</Length><Attenuation>0.19</Attenuation><FiberWavelengths><FiberWavelength><Wavelength>1550</Wavelength></FiberWavelength></FiberWavelengths></SchemeElement>
    <SchemeElement xsi:type=""Connector""><Id>2</Id><NumberOfPorts>1</NumberOfPorts><LossInDb>0.3</LossInDb><PortParameters><Items><PortParameter /></Items></PortParameters></SchemeElement>
  </Elements>
</Scheme>";

        [Fact]
        public void Old_V1_file_is_upgraded_to_V2()
        {
            var scheme = Serializer.FromXmlString(V1);

            // Passes only if the upgrade turns the GraphTopology items into connections 0>1 and
            // 1>2, and the fiber's Attenuation of 0.19 into its 1550 nm entry.
            AssertSameLine(scheme);
            Assert.Equal(100, scheme.MeasurementParameters.PulseWidth);
        }
    }
}
