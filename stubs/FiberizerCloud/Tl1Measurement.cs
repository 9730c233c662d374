// Stands in for an OTDR's measurement (TL1 service, RTU): the project's TraceGen (027) simulates the line behind the
// port with the parameters asked and TraceToSorConverter makes the SOR.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Brasazo.OtdrDataFormat.OtdrDataFormat;
using Brasazo.SorExaminer.OtdrDataFormat;
using Brasazo.SorExaminer.OtdrDataFormat.Structures;
using FiberizerShared;
using TraceGen;
using TraceGen.Utils;

namespace FiberizerCloud
{
    public class Tl1Measurement
    {
        public const double ConnectorLoss = 0.3;
        public const double FibreAttenuation = 0.2;

        public double Wavelength { get; set; } = 1550;      // nm
        public double PulseWidth { get; set; } = 100;       // ns
        public double DistanceRange { get; set; } = 20;     // km
        public double Resolution { get; set; } = 2;         // m
        public double AveragingTime { get; set; } = 15;     // s
        public double RefractiveIndex { get; set; } = 1.468;
        public double BackscatterCoefficient { get; set; } = -81;

        // The fibre behind the connector: half the distance range, at most 10 km.
        public double LineLength => Math.Min(10000, DistanceRange * 500);

        // "SM1550", "1550 nm", "1550" -> 1550
        public static double ParseWavelength(string text)
        {
            return double.Parse(Regex.Match(text ?? "", @"\d+(\.\d+)?").Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        // OTDR, 2 m inner fibre, connector (0.3 dB, 45 dB return loss), the line's fibre (0.2 dB/km); key events at both ends.
        public byte[] Sor(string mainframeId, string serialNumber)
        {
            var otdr = new Otdr();
            var connector = new Coupler(2);
            connector.TransferRatios[0, 0] = Physics.DecibelsToRatio(-45);
            connector.TransferRatios[0, 1] = connector.TransferRatios[1, 0] = Physics.DecibelsToRatio(-ConnectorLoss);
            NetworkBuilder.ConnectSequentially(new List<IComponent> { otdr, Fibre(2), connector, Fibre(LineLength) });

            var configurator = new OtdrConfigurator
            {
                MeasurementDistanceRange = DistanceRange * 1000,
                MeasurementDistanceResolution = Resolution,
                MeasurementPulseWidth = PulseWidth * 1e-9,
                MeasurementAveragingTime = AveragingTime,
                MeasurementWavelength = Wavelength * 1e-9,
                MeasurementRefractiveIndex = RefractiveIndex
            };
            configurator.ConfigureOtdr(otdr);
            var parameters = configurator.CreateMeasurementParameters();

            var blocks = TraceToSorConverter.Convert(otdr.Measure(parameters), otdr, parameters, RefractiveIndex, AveragingTime);
            blocks.GeneralParameters.NominalWavelength = (int)Math.Round(Wavelength);
            blocks.FixedParameters.ActualWavelength = Wavelength;
            blocks.FixedParameters.PulseWidths = new[] { PulseWidth };
            blocks.SupplierParameters = new SupplierParametersBlock
            {
                SupplierName = "TraceGen", OtdrMainframeId = mainframeId, OpticalModuleSerialNumber = serialNumber
            };
            blocks.IitParameters = new IitParametersBlock();
            blocks.KeyEvents = KeyEvents(new[] { 0, 2 + LineLength });
            using (var stream = new MemoryStream())
            {
                blocks.Save(stream);
                return stream.ToArray();
            }
        }

        private Fiber Fibre(double length)
        {
            return new Fiber
            {
                Length = length,
                AttenuationCoefficient = FibreAttenuation * 1e-3,
                BackscatterCoefficient = BackscatterCoefficient,
                RefractiveIndex = RefractiveIndex
            };
        }

        private KeyEventsBlock KeyEvents(double[] metres)
        {
            var owts = metres.Select(m => (int)SorMath.LenToOwt(m / 1000, RefractiveIndex)).ToArray();
            return new KeyEventsBlock
            {
                KeyEvents = owts.Select((owt, i) => new KeyEvent
                {
                    Index = i + 1,
                    EventPropagationTime = owt,
                    LeadInFiberAttenuationCoefficient = SorMath.DbByKmToDbByOwt(FibreAttenuation, RefractiveIndex),
                    EventLoss = i == 0 ? ConnectorLoss : 0,
                    EventReflectance = i == 0 ? -45 : 0,
                    EventCode = i == 0 ? "1F9999" : "0E9999",
                    LossMeasurementTechnique = LossMeasurementTechnique.LeastSquaresApproximation
                }).ToArray(),
                EndToEndLoss = ConnectorLoss + FibreAttenuation * LineLength / 1000,
                EndToEndMarkerPositions = new[] { owts.First(), owts.Last() }
            };
        }
    }
}
