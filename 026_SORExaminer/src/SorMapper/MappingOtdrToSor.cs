/*
 * AutoMapper profile that turns parsed OTDR file blocks into the SorData domain model. The
 * int-to-Owt and KeyEvent-to-MyEvent maps support the main OtdrDataKnownBlocks-to-SorData map.
 * That map fills original data points, key events, source and hidden info from the source block
 * and explicitly ignores most other destination members. After mapping, each key event gets a
 * lead-in segment length from consecutive propagation times, and then
 * PartialMappingExtensions.OtdrToSorAfterMap receives both destination and source.
 */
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
        /// <summary>
        /// Registers every map of this profile; AutoMapper reads these registrations when a
        /// configuration is built from the profile.
        /// </summary>
        public MappingOtdrToSor()
        {
            ;
            // The identity lambda compiles as a Func<int, Owt> only through an implicit int-to-Owt
            // conversion, so that conversion performs the actual mapping.
            this.CreateMap<int, Owt>().ConvertUsing(x => x);
            // Index, IsReflective and IsEndOfFiber get no value from this map. MarkerLocations is
            // skipped in the member pass and filled afterwards from
            // KeyEventsMappingRules.MarkersToFiberizerModel applied to the whole source event.
            this.CreateMap<KeyEvent, MyEvent>()
                   .ForMember(d => d.Index, d => d.Ignore())
                   .ForMember(d => d.IsReflective, d => d.Ignore())
                   .ForMember(d => d.IsEndOfFiber, d => d.Ignore())
                   .ForMember(d => d.LossMeasurementTechnique, d => d.MapFrom(s => ToFiberizerModel(s.LossMeasurementTechnique)))
                   .ForMember(d => d.MarkerLocations, d => d.Ignore())
                   .AfterMap((s, d) => d.MarkerLocations = KeyEventsMappingRules.MarkersToFiberizerModel(s).MarkerLocations);

            // Explicitly mapped members are OriginalDataPoints (deserialized from the whole
            // block), KeyEvents (empty collection when the source has none), Source (the block
            // itself) and HiddenSorDataInfo (deserialized only when IitParameters is present, else
            // a new empty instance).
            this.CreateMap<OtdrDataKnownBlocks, SorData>()
                   .ForMember(d => d.Span,                                  d => d.Ignore())
                   .ForMember(d => d.Landmarks,                 d => d.Ignore())
                   .ForMember(d => d.ActualWavelength, d => d.Ignore())
                   .ForMember(d => d.AcquisitionOffsetDistance, d => d.Ignore())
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
                   .ForMember(d => d.ReflectanceThreshold, d => d.Ignore())
                   .ForMember(d => d.TraceType, d => d.Ignore())
                   .ForMember(d => d.CableId, d => d.Ignore())
                   .ForMember(d => d.FiberId, d => d.Ignore())
                   .ForMember(d => d.OriginatingLocation, d => d.Ignore())
                   .ForMember(d => d.TerminatingLocation, d => d.Ignore())
                   .ForMember(d => d.NominalWavelength, d => d.Ignore())
                   .ForMember(d => d.FiberType,
                              d => d.Ignore())
                   .ForMember(d => d.CableCode, d => d.Ignore())
                   .ForMember(d => d.LineStatus,
                              d => d.Ignore())
                   .ForMember(d => d.UserOffset, d => d.Ignore())
                   .ForMember(d => d.UserOffsetDistance, d => d.Ignore())
                   .ForMember(d => d.SupplierName, d => d.Ignore())
                   .ForMember(d => d.OtdrMainframeId, d => d.Ignore())
                   .ForMember(d => d.OpticalModuleId, d => d.Ignore())
                   .ForMember(d => d.SoftwareRevision, d => d.Ignore())
                   .ForMember(
                              d => d.OriginalDataPoints,
                              d => 
                                  d.MapFrom(a => NoMappingExtensions.DeserializeDataPoints(a)))
                   .ForMember(d => d.DataPoints, d => d.Ignore())
                   .ForMember(d => d.KeyEvents, d => d.MapFrom(s => s.KeyEvents == null ? new EventsCollection() : s.KeyEvents.ToEventsCollection()))
                   .ForMember(d => d.Source, d => d.MapFrom(s => s))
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
                   .AfterMap((s, d) =>
                             {
                                 // KeyEvents is never null here because the member mapping
                                 // substitutes an empty collection, so an empty list skips the
                                 // loop. Each lead-in is the gap to the previous event, the first
                                 // measured from zero: propagation times 100, 250, 400 give
                                 // lead-ins 100, 150, 150.
                                 for (var i = 0; i < d.KeyEvents.Count; i++)
                                     d.KeyEvents[i].LeadInSegmentLength = d.KeyEvents[i].EventPropagationTime
                                                                          - (i == 0 ? (Owt)0 : d.KeyEvents[i - 1].EventPropagationTime);
                             })
                   .AfterMap((s, d) => PartialMappingExtensions.OtdrToSorAfterMap(d, s));
        }
#pragma warning restore SA0002 // Code must not contain empty statement.
#pragma warning restore SA1106 // Code must not contain empty statements.

        /// <summary>
        /// Translates the file-format loss technique into the domain enum of the same meaning.
        /// </summary>
        private static DomainModel.Sor.LossMeasurementTechnique ToFiberizerModel(OtdrDataFormat.LossMeasurementTechnique technique)
        {
            switch (technique)
            {
                case OtdrDataFormat.LossMeasurementTechnique.TwoPoint:
                    return DomainModel.Sor.LossMeasurementTechnique.TwoPoint;
                case OtdrDataFormat.LossMeasurementTechnique.Other:
                    return DomainModel.Sor.LossMeasurementTechnique.Other;
                // Any value other than TwoPoint or Other, including a number outside the enum's
                // named values, becomes LeastSquares.
                default:
                    return DomainModel.Sor.LossMeasurementTechnique.LeastSquares;
            }
        }
    }
}

#pragma warning restore 1591
