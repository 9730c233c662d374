/*
 * Configures AutoMapper conversions from the in-memory SOR domain model (SorData,
 * EventsCollection, MyEvent, Owt and the loss technique enum) into the OTDR file-format blocks.
 * Most maps copy only members whose names match and explicitly ignore the rest. Ignored members
 * are left as the destination already holds them, and AutoMapper's configuration validation does
 * not report them as unmapped. The event maps compose: the EventsCollection map fills its array
 * through the MyEvent map, which in turn uses the Owt map for any Owt-typed members.
 */
using AutoMapper;
using Brasazo.SorExaminer.DomainModel.Sor;
using Brasazo.SorExaminer.OtdrDataFormat;
using Brasazo.SorExaminer.OtdrDataFormat.Structures;
using System.Linq;

namespace Brasazo.SorExaminer
{
    public class PartialSorToOtdrMappingProfile : Profile
    {
        public PartialSorToOtdrMappingProfile()
        {
            // Math.Round with no mode uses banker's rounding before the cast, so 2.5 becomes 2,
            // 3.5 becomes 4, and 2.6 becomes 3.
            CreateMap<Owt, int>().ConvertUsing(x => (int)System.Math.Round(x.Value));
            // Only TwoPoint and Other have explicit matches. Every other domain value, including
            // any added to the enum later, falls through to LeastSquaresApproximation.
            CreateMap<DomainModel.Sor.LossMeasurementTechnique, OtdrDataFormat.LossMeasurementTechnique>().ConvertUsing(x => x == DomainModel.Sor.LossMeasurementTechnique.TwoPoint ? OtdrDataFormat.LossMeasurementTechnique.TwoPoint
                : x == DomainModel.Sor.LossMeasurementTechnique.Other ? OtdrDataFormat.LossMeasurementTechnique.Other : OtdrDataFormat.LossMeasurementTechnique.LeastSquaresApproximation);

            // Indexes are shifted by one, so the domain event at index 0 is written as event 1.
            // MarkerLocations is never filled by this map. Markers is computed by
            // KeyEventsMappingRules.MarkersToSorFormat from the whole source event rather than
            // copied.
            CreateMap<MyEvent, KeyEvent>()
                .ForMember(d => d.Index, d => d.MapFrom(p => p.Index + 1))
                .ForMember(d => d.MarkerLocations, d => d.Ignore())
                .ForMember(d => d.Markers, d => d.MapFrom(x => KeyEventsMappingRules.MarkersToSorFormat(x)));

            // KeyEventsAray is mapped from the collection object itself, so each element goes
            // through the MyEvent to KeyEvent map above. EventCount, the revision and the offsets
            // are not derived here, so EventCount is not set from the number of mapped events by
            // this map.
            CreateMap<EventsCollection, KeyEventsBlock>()
                .ForMember(d => d.Revision, d => d.Ignore())
                .ForMember(d => d.EventCount, d => d.Ignore())
                .ForMember(d => d.UserOffset, d => d.Ignore())
                .ForMember(d => d.EventTypeTableCount, d => d.Ignore())
                .ForMember(d => d.UserOffsetDistance, d => d.Ignore())
                .ForMember(d => d.EventTypeTables, d => d.Ignore())
                .ForMember(d => d.KeyEventsAray, d => d.MapFrom(r => r));

            // Only FixedParametersBlock members whose names match SorData members are copied. The
            // identifier, version, time, data point count, resolution, refractive and backscatter
            // coefficients and averaging list are left untouched.
            CreateMap<SorData, FixedParametersBlock>()
                .ForMember(d => d.Id, d => d.Ignore())
                .ForMember(d => d.TraceVersion, d => d.Ignore())
                .ForMember(d => d.Time, d => d.Ignore())
                .ForMember(d => d.Revision, d => d.Ignore())
                .ForMember(d => d.DataPointsNum, d => d.Ignore())
                .ForMember(d => d.ResolutionCentimetrs, d => d.Ignore())
                .ForMember(d => d.IorCoef, d => d.Ignore())
                .ForMember(d => d.BackScatteringCoef, d => d.Ignore())
                .ForMember(d => d.AverageTimesList, d => d.Ignore());

            // FileName and Language are excluded, so this map never sets them on the general
            // parameters block.
            CreateMap<SorData, GeneralParametersBlock>()
                .ForMember(d => d.FileName, d => d.Ignore())
                .ForMember(d => d.Language, d => d.Ignore());

            // Origin is the only supplier block member this map leaves alone.
            CreateMap<SorData, SupplierParametersBlock>()
                .ForMember(d => d.Origin, d => d.Ignore());

            // Nearly every member of this block is ignored, so the map copies only whatever
            // IitParametersBlock members match SorData by name and are not listed below. SpanBegin
            // and SpanEnd are ignored during member mapping so that they are filled solely by the
            // AfterMap step at the end.
            CreateMap<SorData, IitParametersBlock>()
                .ForMember(d => d.Origin, d => d.Ignore())
                .ForMember(d => d.TestCode, d => d.Ignore())
                .ForMember(d => d.Coil, d => d.Ignore())
                .ForMember(d => d.DigitizeRate, d => d.Ignore())
                .ForMember(d => d.DigitizeResolution, d => d.Ignore())
                .ForMember(d => d.DigitizeBandwidth, d => d.Ignore())
                .ForMember(d => d.AcquiredAverages, d => d.Ignore())
                .ForMember(d => d.AveragingTime, d => d.Ignore())
                .ForMember(d => d.ClockSource, d => d.Ignore())
                .ForMember(d => d.AveragingTime2, d => d.Ignore())
                .ForMember(d => d.PonParameters, d => d.Ignore())
                .ForMember(d => d.AverageD, d => d.Ignore())
                .ForMember(d => d.ExtendedGroupIndex, d => d.Ignore())
                .ForMember(d => d.TemperatureK, d => d.Ignore())
                .ForMember(d => d.Vld, d => d.Ignore())
                .ForMember(d => d.LaserClass, d => d.Ignore())
                .ForMember(d => d.BcGroupIndexList, d => d.Ignore())
                .ForMember(d => d.IorValue, d => d.Ignore())
                .ForMember(d => d.Noise, d => d.Ignore())
                .ForMember(d => d.Offset, d => d.Ignore())
                .ForMember(d => d.IitServiceInfo, d => d.Ignore())
                .ForMember(d => d.IndexCount, d => d.Ignore())
                .ForMember(d => d.IitBlockParameters, d => d.Ignore())
                .ForMember(d => d.Dsp, d => d.Ignore())
                .ForMember(d => d.PreciseIorValue, d => d.Ignore())
                .ForMember(d => d.GroupIndexArray, d => d.Ignore())
                .ForMember(d => d.MeasureTimeArray, d => d.Ignore())
                .ForMember(d => d.Snr, d => d.Ignore())
                .ForMember(d => d.Snr015Size, d => d.Ignore())
                .ForMember(d => d.Snr015Table, d => d.Ignore())
                .ForMember(d => d.Sampling, d => d.Ignore())
                .ForMember(d => d.MaximumAverages, d => d.Ignore())
                .ForMember(d => d.AverageCounter, d => d.Ignore())
                .ForMember(d => d.IitBlocksRevision, d => d.Ignore())
                .ForMember(d => d.AveragingUnit, d => d.Ignore())
                .ForMember(d => d.AverageSnrs, d => d.Ignore())
                .ForMember(d => d.LineState, d => d.Ignore())
                .ForMember(d => d.VlType, d => d.Ignore())
                .ForMember(d => d.VlEvents, d => d.Ignore())
                .ForMember(d => d.Ranging, d => d.Ignore())
                .ForMember(d => d.ControlFlags, d => d.Ignore())
                .ForMember(d => d.Reel, d => d.Ignore())
                .ForMember(d => d.ScatteringType, d => d.Ignore())
                .ForMember(d => d.ScatteringCoefD, d => d.Ignore())
                .ForMember(d => d.ScatteringCoefE, d => d.Ignore())
                .ForMember(d => d.Dft, d => d.Ignore())
                .ForMember(d => d.SpanBegin, d => d.Ignore())
                .ForMember(d => d.SpanEnd, d => d.Ignore())
                .ForMember(d => d.FabryPerot, d => d.Ignore())
                .ForMember(d => d.Overrange, d => d.Ignore())
                .ForMember(d => d.PonParameters2, d => d.Ignore())
                .ForMember(d => d.MeasurementDirection, d => d.Ignore())
                .ForMember(d => d.ResolutionCentimetrs, d => d.Ignore())
                .ForMember(d => d.FirmwareLaserWavelength, d => d.Ignore())
                .ForMember(d => d.AcquisitionOffsetDistance, d => d.Ignore())
                .ForMember(d => d.AcquisitionPulseWidth, d => d.Ignore())
                .ForMember(d => d.BacReflectance, d => d.Ignore())
                .ForMember(d => d.AveragingJ, d => d.Ignore())
                .ForMember(d => d.ExtAcqRange, d => d.Ignore())
                .ForMember(d => d.TestParametersString, d => d.Ignore())
                .ForMember(d => d.CrcInfoBlockDscrMap, d => d.Ignore())
                .ForMember(d => d.CrcInfoBlockSize, d => d.Ignore())
                .ForMember(d => d.FwVetDataState, d => d.Ignore())
                .ForMember(d => d.Id, d => d.Ignore())
                .ForMember(d => d.IitLaserSourceParamsBlock, d => d.Ignore())
                .AfterMap((s, i) =>
                {
                    // AfterMap runs after member mapping, so this assignment is the only place
                    // SpanBegin gets its value in this map.
                    i.SpanBegin = s.GetSpanBeginLocationInfo();
                    // SpanEnd is set the same way, from SorData's span-end location info.
                    i.SpanEnd = s.GetSpanEndLocationInfo();
                });
        }
    }
}
