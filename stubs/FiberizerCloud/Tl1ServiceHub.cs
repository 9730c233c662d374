// Stands in for the site's Tl1ServiceHub and the real OTDRs behind it: each OTDR keeps the measurement
// parameters it is set and measures with them (Tl1Measurement); full measurements land in the project's files.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Fiberizer.Common;
using FiberizerWeb.LorvarelService;
using FiberizerWeb.Utils;

namespace FiberizerCloud
{
    public class Tl1ServiceHub : DeviceHub
    {
        private static readonly ConcurrentDictionary<string, Otdr> Otdrs = new ConcurrentDictionary<string, Otdr>();

        private Otdr Device => Otdrs.GetOrAdd((string)State["OtdrId"] ?? "", id => new Otdr(id));

        public OtdrParameters GetOtdrParameters()
        {
            Received("OTDR parameters read");
            return new OtdrParameters
            {
                WL = new[] { "SM1310", "SM1550", "SM1625" },
                LMAX = new[] { "2", "5", "10", "20", "40", "80" },
                PLS = new[] { "10", "30", "100", "300", "1000", "3000" },
                TAVR = new[] { "5", "15", "30", "60", "180", "600" },
                LmaxToResolutions = new Dictionary<string, string[]>
                {
                    ["2"] = new[] { "0.25", "0.5", "1" },
                    ["5"] = new[] { "0.5", "1", "2" },
                    ["10"] = new[] { "1", "2", "4" },
                    ["20"] = new[] { "2", "4", "8" },
                    ["40"] = new[] { "4", "8", "16" },
                    ["80"] = new[] { "8", "16", "32" }
                }
            };
        }

        public void SetOtdrParameters(MeasurementParameters parameters)
        {
            var otdr = Device;
            lock (otdr)
                otdr.Parameters = parameters;
            Received($"parameters set: {parameters.Wavelength} nm, {parameters.PulseWidth} ns");
        }

        public Guid RunAndGetFullMeasurement(string name)
        {
            var sor = Measure(Device, Device.Parameters);
            return sor == null ? Guid.Empty : SaveSor(name, sor);
        }

        // The SOR zipped as the client's ZipUtility unzips it; not kept.
        public byte[] RunAndGetFastMeasurement()
        {
            var sor = Measure(Device, Device.Parameters);
            return sor == null ? null : ZipUtility.Zip(sor);
        }

        // One measurement a wavelength, each saved into the project's files, with the numbers the cable instance shows (and
        // keeps).
        public Dictionary<double, WavelengthMeasurement> GenerateTraceFull(MeasurementParameters[] parametersCollection, string name,
            Guid cableInstanceFileId, string fiberKey)
        {
            var otdr = Device;
            var result = new Dictionary<double, WavelengthMeasurement>();
            foreach (var parameters in parametersCollection)
            {
                var sor = Measure(otdr, parameters);
                if (sor == null)
                    return null;
                var measurement = Measurement(parameters);
                var attenuation = Tl1Measurement.ConnectorLoss + Tl1Measurement.FibreAttenuation * measurement.LineLength / 1000;
                result[parameters.Wavelength] = new WavelengthMeasurement
                {
                    SorFileId = SaveSor($"{name}_{parameters.Wavelength}", sor),
                    SorFileDerivedNumbers = new SorFileDerivedNumbers
                    {
                        FirstKeyEventLossLimit = 0.5,
                        IsGoodQualityConnection = Tl1Measurement.ConnectorLoss <= 0.5,
                        SpanDistance = measurement.LineLength + 2,
                        IsSpanDistanceOk = true,
                        Attenuation = attenuation,
                        IsAttenuationOk = true,
                        IsEventsCountGreaterThenTwo = false
                    }
                };
            }
            if (cableInstanceFileId != Guid.Empty)
                CableInstances.Record(CloudData.FindProject(ProjectId, null), cableInstanceFileId, fiberKey, result);
            return result;
        }

        public void Stop()
        {
            Device.StopRequested = true;
            Received("stopping");
        }

        private byte[] Measure(Otdr otdr, MeasurementParameters parameters)
        {
            if (parameters == null)
            {
                Exception("No measurement parameters are set");
                throw new InvalidOperationException("No measurement parameters are set");
            }
            lock (otdr)
            {
                if (otdr.IsMeasuring)
                    return null;
                otdr.IsMeasuring = true;
                otdr.StopRequested = false;
            }
            try
            {
                var measurement = Measurement(parameters);
                Received($"measuring at {measurement.Wavelength} nm, {measurement.PulseWidth} ns, {measurement.DistanceRange} km");
                var sor = measurement.Sor(otdr.MainframeId, otdr.SerialNumber);
                if (otdr.StopRequested)
                    throw new InvalidOperationException("The measurement was stopped");
                Received("measured");
                return sor;
            }
            finally
            {
                otdr.IsMeasuring = false;
            }
        }

        private static Tl1Measurement Measurement(MeasurementParameters parameters)
        {
            var measurement = new Tl1Measurement { Wavelength = parameters.Wavelength };
            if (parameters.PulseWidth.HasValue)
                measurement.PulseWidth = parameters.PulseWidth.Value;
            if (parameters.DistanceRange.HasValue)
                measurement.DistanceRange = parameters.DistanceRange.Value;
            if (parameters.SamplingResolution.HasValue)
                measurement.Resolution = parameters.SamplingResolution.Value;
            if (parameters.AveragingTime.HasValue)
                measurement.AveragingTime = parameters.AveragingTime.Value.TotalSeconds;
            if (parameters.RefractiveIndex.HasValue)
                measurement.RefractiveIndex = parameters.RefractiveIndex.Value;
            if (parameters.BackscatterCoefficient.HasValue)
                measurement.BackscatterCoefficient = parameters.BackscatterCoefficient.Value;
            return measurement;
        }

        private class Otdr
        {
            public Otdr(string id)
            {
                MainframeId = "OTDR" + ((uint)id.GetHashCode() % 100000).ToString("D5");
                SerialNumber = "OM" + ((uint)id.GetHashCode() % 10000).ToString("D4");
            }

            public string MainframeId { get; }
            public string SerialNumber { get; }
            public MeasurementParameters Parameters { get; set; }
            public bool IsMeasuring { get; set; }
            public bool StopRequested { get; set; }
        }
    }
}
