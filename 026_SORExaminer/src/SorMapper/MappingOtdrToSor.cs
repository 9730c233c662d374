#pragma warning disable 1591

namespace Brasazo.SorExaminer
{
    using System;
    using System.Linq;

    using AutoMapper;

    using DomainModel.Sor;

    using Brasazo.OtdrDataFormat.OtdrDataFormat;
    using Brasazo.SorExaminer.OtdrDataFormat;
    using Brasazo.SorExaminer.OtdrDataFormat.Structures;

    /* 
     * Documentation: http://docs.automapper.org/en/stable/Getting-started.html
     */

    public class MappingOtdrToSor : Profile
    {
#pragma warning disable SA1106 // Code must not contain empty statements.
#pragma warning disable SA0002 // Code must not contain empty statement.
        public MappingOtdrToSor()
        {
            ;
            this.CreateMap<KeyEvent, MyEvent>()
                   .ForMember(d => d.EventOwt, d => d.Ignore())
                   .ForMember(d => d.Markers, d => d.Ignore())
                   .ForMember(d => d.IsNew, d => d.Ignore())
                   .ForMember(d => d.IsChanged, d => d.Ignore())
                   .ForMember(d => d.LeftMarkerOwt, d => d.Ignore())
                   .ForMember(d => d.RightMarkerOwt, d => d.Ignore())
                   .ForMember(d => d.EndOfEventOwt, d => d.Ignore())
                   .ForMember(d => d.PeakOwt, d => d.Ignore())
                   .ForMember(d => d.StartOfEventOwt, d => d.Ignore())
                   .ForMember(d => d.LeftLsaCoeffs, d => d.Ignore())
                   .ForMember(d => d.RightLsaCoeffs, d => d.Ignore())
                   .ForMember(d => d.Index, d => d.Ignore())
                   .ForMember(d => d.LeftLsaPoints, d => d.Ignore())
                   .ForMember(d => d.RightLsaPoints, d => d.Ignore())
                   .ForMember(d => d.IsReflective, d => d.Ignore())
                   .ForMember(d => d.IsEndOfFiber, d => d.Ignore())
                   .ForMember(d => d.IsManual, d => d.Ignore())
                   .ForMember(d => d.IsSaturated, d => d.Ignore())
                   .ForMember(d => d.IsLocked, d => d.Ignore())
                   .ForMember(d => d.IsHidden, d => d.Ignore())
                   .ForMember(d => d.ReflectanceLevel, d => d.Ignore())
                   .ForMember(d => d.Number, d => d.Ignore())
                   .ForMember(d => d.ReflectionPeakOwt, d => d.Ignore())
                   .ForMember(d => d.LossValid, d => d.Ignore())
                   .ForMember(d => d.ReflectanceValid, d => d.Ignore())
                   .ForMember(d => d.AttCoeffValid, d => d.Ignore());

            this.CreateMap<OtdrDataKnownBlocks, SorData>()
                   .ForMember(d => d.Span,                                  d => d.Ignore())
                   .ForMember(d => d.AttOffset,                                   d => d.Ignore())
                   .ForMember(d => d.DsfLaunch, d => d.Ignore())
                   .ForMember(d => d.AttOffsetValid, d => d.Ignore())
                   .ForMember(d => d.DsfLaunchValid, d => d.Ignore())
                   .ForMember(d => d.ZeroOwt, d => d.Ignore())
                   .ForMember(d => d.AttDsfLaunch, d => d.Ignore())
                   .ForMember(d => d.AttThrshEvent,                       d => d.Ignore())
                   .ForMember(d => d.LossThrshEventFromMarkers,                   d => d.Ignore())
                   .ForMember(d => d.AttMarkers, d => d.Ignore())
                   .ForMember(d => d.LossMarkers, d => d.Ignore())
                   .ForMember(d => d.Landmarks,                 d => d.Ignore())
                   .ForMember(d => d.DateAndTime,
                              d => d.Ignore())
                   .ForMember(d => d.ActualWavelength, d => d.Ignore())
                   .ForMember(d => d.AcquisitionOffsetDistance, d => d.Ignore())
                   .ForMember(d => d.PulseWidth, d => d.Ignore())
                   .ForMember(d => d.DataSpacing, d => d.Ignore())
                   .ForMember(d => d.AcquisitionRangeDistance, d => d.Ignore())
                   .ForMember(d => d.AcquisitionRange, d => d.Ignore())
                   .ForMember(d => d.BackscatterCoefficient, d => d.Ignore())
                   .ForMember(d => d.NumberOfAverages, d => d.Ignore())
                   .ForMember(d => d.FrontPanelOffset, d => d.Ignore())
                   .ForMember(d => d.AcquisitionOffset, d => d.Ignore())
                   .ForMember(
                              d => d.RefractionIndex,
                              d => d.Ignore())
                   .ForMember(d => d.NoiseFloorLevel, d => d.Ignore())
                   .ForMember(d => d.PowerOffsetFirstPoint, d => d.Ignore())
                   .ForMember(d => d.LossThreshold, d => d.Ignore())
                   .ForMember(d => d.ReflectanceThreshold, d => d.Ignore())
                   .ForMember(d => d.TraceType, d => d.Ignore())
                   .ForMember(d => d.UnitOfDistance,
                              d => d.Ignore())
                   .ForMember(d => d.CableId, d => d.Ignore())
                   .ForMember(d => d.FiberId, d => d.Ignore())
                   .ForMember(d => d.OriginatingLocation, d => d.Ignore())
                   .ForMember(d => d.TerminatingLocation, d => d.Ignore())
                   .ForMember(d => d.NominalWavelength, d => d.Ignore())
                   .ForMember(d => d.FiberType,
                              d => d.Ignore())
                   .ForMember(d => d.NumberOfWaves,
                              d => d.Ignore())
                   .ForMember(d => d.CableCode, d => d.Ignore())
                   .ForMember(d => d.CurrentDataFlag, d => d.Ignore())
                   .ForMember(d => d.LineId,
                              d => d.Ignore())
                   .ForMember(d => d.LineStatus,
                              d => d.Ignore())
                   .ForMember(d => d.UserOffset, d => d.Ignore())
                   .ForMember(d => d.UserOffsetDistance, d => d.Ignore())
                   .ForMember(d => d.OperatorName,
                              d => d.Ignore())
                   .ForMember(d => d.Comments,
                              d => d.Ignore())
                   .ForMember(d => d.AttCoeff, d => d.Ignore())
                   .ForMember(d => d.DataStamp,
                              d => d.Ignore())
                   .ForMember(d => d.SupplierName, d => d.Ignore())
                   .ForMember(d => d.OtdrMainframeId, d => d.Ignore())
                   .ForMember(d => d.OtdrMainframeSn, d => d.Ignore())
                   .ForMember(d => d.OpticalModuleId, d => d.Ignore())
                   .ForMember(d => d.OpticalModuleSn, d => d.Ignore())
                   .ForMember(d => d.SoftwareRevision, d => d.Ignore())
                   .ForMember(d => d.SupplierOther, d => d.Ignore())
                   .ForMember(
                              d => d.DataPointSpacing,
                              d => d.Ignore())
                   .ForMember(
                              d => d.DataPointsCollection,
                              d => 
                                  d.MapFrom(a => NoMappingExtensions.DeserializeDataPoints(a)))
                   .ForMember(
                              d => d.Has10Md2Block,
                              d =>
                                  
                                      d.MapFrom(
                                              s =>
                                                  (s.IitParameters != null) && 
                                                      s.IitParameters.Parameters.HasFlag(IitBlockParameters.I10MD2XBlockValid)))
                   .ForMember(
                              d => d.Has10Md3Block,
                              d =>
                                      d.MapFrom(
                                              s =>
                                                  (s.IitParameters != null) && 
                                                      s.IitParameters.Parameters.HasFlag(IitBlockParameters.I10MD3XBlockValid)))
                   .ForMember(d => d.RefDataPointsCollection, d => d.Ignore())
                   .ForMember(d => d.OtdrDataKnownBlocks, d => d.MapFrom(s => s))
                   .ForMember(d => d.HiddenSorDataInfo,
                              d => 
                                      d.MapFrom(
                                              s =>
                                                  (s.IitParameters != null)
                                                      ? s.DeserializeHiddenSorDataInfo()
                                                      : new HiddenSorDataInfo()))
                   .ForMember(
                              d => d.MeasurementDirection,
                              d => d.Ignore())
                   .ForMember(d => d.PonType,
                              d => d.Ignore())
                   .ForMember(d => d.OtdrPulseWidth,
                              d => d.Ignore())
                   .ForMember(d => d.NumberOfPulses,
                              d => d.Ignore())
                   .ForMember(d => d.FileName, d => d.Ignore())
                   .ForMember(d => d.FilePath, d => d.Ignore())
                   .ForMember(d => d.OtdrModel, d => d.Ignore())
                   .ForMember(d => d.OtdrSerialNumber, d => d.Ignore())
                   .AfterMap((s, d) => PartialMappingExtensions.OtdrToSorAfterMap(d, s));
        }
#pragma warning restore SA0002 // Code must not contain empty statement.
#pragma warning restore SA1106 // Code must not contain empty statements.
    }
}

#pragma warning restore 1591
