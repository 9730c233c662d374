// Stands in for the site's RtuHub and the RTU devices behind it: an RTU at each address keeps what it is set
// (ports count, monitoring state and periods, base traces) and answers from it; it measures with Tl1Measurement.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FiberizerApi.Shared.Models;
using ApiOtdr = RtuApi.Shared.Models.ApiOtdr;
using RtuApi.Shared.Models;

namespace FiberizerCloud
{
    public class RtuHub : DeviceHub
    {
        private static readonly ConcurrentDictionary<string, Rtu> Rtus = new ConcurrentDictionary<string, Rtu>();
        private static readonly string[] LaserUnits = { "1310", "1550" };
        private static readonly string[] DistanceRanges = { "2", "5", "10", "20", "40" };

        private Rtu Device
        {
            get
            {
                var address = (string)State["RtuBaseAddress"];
                return Rtus.GetOrAdd(string.IsNullOrEmpty(address) ? (string)State["RtuId"] : address, key => new Rtu(key));
            }
        }

        public ApiOtdr GetRtuParametersAsync()
        {
            var rtu = Device;
            Received("RTU parameters read");
            return new ApiOtdr
            {
                MainframeId = rtu.MainframeId,
                OpticalModuleSerialNumber = rtu.SerialNumber,
                LaserUnits = LaserUnits.Select(name => new ApiLaserUnit
                {
                    Name = name,
                    Settings = DistanceRanges.Select(range => new ApiLaserUnitSetting
                    {
                        DistanceRange = range,
                        PulseDurations = new List<string> { "10", "30", "100", "300", "1000" },
                        Resolutions = new List<string> { "0.5", "1", "2", "4" },
                        AveragingTimes = new List<string> { "15", "30", "60", "180" }
                    }).ToList()
                }).ToList()
            };
        }

        public ApiRtuSummary GetRtuSummaryAsync()
        {
            var rtu = Device;
            lock (rtu)
            {
                return new ApiRtuSummary
                {
                    State = rtu.State,
                    UseOtau = rtu.Ports.Count > 1,
                    PortsItems = new RtuApiCollectionWrapper<ApiPort>
                    {
                        Items = rtu.Ports.Select((port, i) => new ApiPort
                        {
                            State = port.State,
                            Cycles = new List<ApiPortCycle>
                            {
                                new ApiPortCycle
                                {
                                    Id = (i + 1).ToString(),
                                    Name = "monitoring",
                                    Period = port.Period,
                                    State = port.State,
                                    BaseSorFileId = port.BaseSorFileId,
                                    LastPassed = port.LastPassed,
                                    LastFailed = port.LastFailed
                                }
                            }
                        }).ToList(),
                        Total = rtu.Ports.Count
                    }
                };
            }
        }

        public bool SetRtuPortsCountAsync(int count)
        {
            if (count < 1)
                throw new InvalidOperationException("An RTU has at least one port");
            var rtu = Device;
            lock (rtu)
            {
                while (rtu.Ports.Count < count)
                    rtu.Ports.Add(new RtuPort());
                rtu.Ports.RemoveRange(count, rtu.Ports.Count - count);
            }
            Received($"ports count: {count}");
            return true;
        }

        public bool SetRtuPortMonitoringPeriod(int portIndex, int period)
        {
            var rtu = Device;
            lock (rtu)
                rtu.Port(portIndex).Period = period;
            Received($"port {portIndex + 1}: period {period} s");
            return true;
        }

        public bool SetRtuPortMonitoringState(int portIndex, string state)
        {
            var rtu = Device;
            lock (rtu)
                rtu.Port(portIndex).State = state == "disabled" ? "disabled" : "idle";
            Received($"port {portIndex + 1}: monitoring {state}");
            RunMonitoringPass(rtu);
            return true;
        }

        public bool SetRtuMonitoringStateAsync(string state)
        {
            var rtu = Device;
            lock (rtu)
                rtu.State = state == "enabled" ? "enabled" : "disabled";
            Received($"monitoring {rtu.State}");
            RunMonitoringPass(rtu);
            return true;
        }

        public Guid MeasureRtuAsync(string name, ApiMeasurementRequest request)
        {
            var parameters = request.OtdrParameters;
            var measurement = new Tl1Measurement
            {
                Wavelength = Tl1Measurement.ParseWavelength(parameters.LaserUnit),
                PulseWidth = parameters.PulseDuration,
                DistanceRange = ParseNumber(parameters.DistanceRange, 20),
                Resolution = ParseNumber(parameters.Resolution, 2),
                AveragingTime = ParseNumber(parameters.AveragingTime, 15),
                RefractiveIndex = parameters.RefractiveIndex > 1 ? parameters.RefractiveIndex : 1.468,
                BackscatterCoefficient = parameters.BackscatterCoefficient < 0 ? parameters.BackscatterCoefficient : -81
            };
            var sor = Measure(Device, request.Port ?? 0, measurement);
            return sor == null ? Guid.Empty : SaveSor(name, sor);
        }

        public bool SetPortBaseTraceAsync(int portIndex, Guid sorFileId)
        {
            var rtu = Device;
            lock (rtu)
                rtu.Port(portIndex).BaseSorFileId = sorFileId;
            Received($"port {portIndex + 1}: base trace set");
            return true;
        }

        public Guid GetAndSavePortBaseTraceAsync(int portIndex, string name)
        {
            var rtu = Device;
            var sor = Measure(rtu, portIndex, new Tl1Measurement());
            if (sor == null)
                return Guid.Empty;
            var id = SaveSor(name, sor);
            lock (rtu)
                rtu.Port(portIndex).BaseSorFileId = id;
            return id;
        }

        // The port's last monitoring trace (passed or failed) saved for the route.
        public Guid SetRtuRouteLastMeasurementAsync(int portIndex, bool isOk, Guid routeId, string name)
        {
            var rtu = Device;
            byte[] sor;
            lock (rtu)
                sor = rtu.Port(portIndex).LastTrace;
            return SaveSor(name, sor ?? Measure(rtu, portIndex, new Tl1Measurement()));
        }

        public void Stop()
        {
            Device.StopRequested = true;
            Received("stopping");
        }

        private byte[] Measure(Rtu rtu, int portIndex, Tl1Measurement measurement)
        {
            lock (rtu)
            {
                rtu.Port(portIndex);
                if (rtu.IsMeasuring)
                    return null;
                rtu.IsMeasuring = true;
                rtu.StopRequested = false;
            }
            try
            {
                Received($"port {portIndex + 1}: measuring at {measurement.Wavelength} nm, {measurement.PulseWidth} ns");
                var sor = measurement.Sor(rtu.MainframeId, rtu.SerialNumber);
                if (rtu.StopRequested)
                    throw new InvalidOperationException("The measurement was stopped");
                Received($"port {portIndex + 1}: measured");
                return sor;
            }
            finally
            {
                rtu.IsMeasuring = false;
            }
        }

        // A monitoring pass over the enabled ports of an RTU whose monitoring is on; RtusHub gives the project their status.
        private void RunMonitoringPass(Rtu rtu)
        {
            var now = DateTime.UtcNow;
            var statuses = new List<ApiRtuPortStatus>();
            lock (rtu)
            {
                if (rtu.State != "enabled")
                    return;
                for (var i = 0; i < rtu.Ports.Count; i++)
                {
                    var port = rtu.Ports[i];
                    if (port.State == "disabled")
                        continue;
                    port.LastTrace = new Tl1Measurement().Sor(rtu.MainframeId, rtu.SerialNumber);
                    port.LastPassed = new ApiPortCycleStatus { Result = "ok", Type = "monitoring", Started = now };
                    statuses.Add(new ApiRtuPortStatus { Port = i + 1, MeasurementDate = now, Status = "ok" });
                }
            }
            if (statuses.Any())
                SignalRServer.Push(ProjectId, null, "RtusHub", "OnSetRtuStatus",
                    new ApiRtuStatus { MainframeId = rtu.MainframeId, OpticalModuleSerialNumber = rtu.SerialNumber, Ports = statuses });
        }

        private static double ParseNumber(string text, double otherwise)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : otherwise;
        }

        private class Rtu
        {
            public Rtu(string address)
            {
                MainframeId = "RTU" + ((uint)address.GetHashCode() % 100000).ToString("D5");
                SerialNumber = "OM" + ((uint)address.GetHashCode() % 10000).ToString("D4");
                for (var i = 0; i < 4; i++)
                    Ports.Add(new RtuPort());
            }

            public string MainframeId { get; }
            public string SerialNumber { get; }
            public string State { get; set; } = "disabled";
            public List<RtuPort> Ports { get; } = new List<RtuPort>();
            public bool IsMeasuring { get; set; }
            public bool StopRequested { get; set; }

            public RtuPort Port(int index)
            {
                if (index < 0 || index >= Ports.Count)
                    throw new InvalidOperationException($"The RTU has {Ports.Count} ports");
                return Ports[index];
            }
        }

        private class RtuPort
        {
            public string State { get; set; } = "idle";
            public int Period { get; set; } = 3600;
            public Guid? BaseSorFileId { get; set; }
            public ApiPortCycleStatus LastPassed { get; set; }
            public ApiPortCycleStatus LastFailed { get; set; }
            public byte[] LastTrace { get; set; }
        }
    }
}
