/*
 * Registers AutoMapper maps that copy fields from several parsed OTDR parameter blocks onto one
 * SorData, plus a landmark conversion. After the IIT block's members are copied, ReadSpan fills
 * the existing Span on the destination.
 */
using AutoMapper;
using Brasazo.SorExaminer.DomainModel.Sor;
using Brasazo.SorExaminer.OtdrDataFormat.Structures;
using System;

namespace Brasazo.SorExaminer
{
    public class PartialOtdrToSorMappingProfile : Profile
    {
        public PartialOtdrToSorMappingProfile()
        {
            CreateMap<FixedParametersBlock, SorData>();

            CreateMap<GeneralParametersBlock, SorData>()
                .ForMember(d => d.UserOffsetDistance, d => d.Condition(s => s.UserOffset == 0));

            CreateMap<SupplierParametersBlock, SorData>();

            // AveragingTime and AcquisitionOffsetDistance are skipped, and the AfterMap step runs
            // once member mapping has finished.
            CreateMap<IitParametersBlock, SorData>()
                .ForMember(d => d.AveragingTime, d => d.Ignore())
                .ForMember(d => d.AcquisitionOffsetDistance, d => d.Ignore())
                .AfterMap((s, d) => ReadSpan(s, d.Span));

            CreateMap<Landmark, MyLandmark>()
                .ForMember(d => d.Code, d => d.MapFrom(s => Enum.IsDefined(typeof(LandmarkCode), s.Code ?? "") ? (LandmarkCode)Enum.Parse(typeof(LandmarkCode), s.Code) : LandmarkCode.Other));
        }

        private static void ReadSpan(IitParametersBlock i, Span span)
        {
            span.BeginIncludesEventLoss = i.SpanBeginIncludesEventLoss;
            span.EndIncludesEventLoss = i.SpanEndIncludesEventLoss;

            // The begin must be given as point measurement indexes, while the end also accepts
            // DataPointsOrPointIndexes; any other combination falls back to defaults.
            bool beginIsDefined = i.SpanBegin.SpanDefinitionMethod == OtdrDataFormat.IitSpanDefinitionMethod.PointMeasurementIndexes;
            bool endIsDefined = i.SpanEnd.SpanDefinitionMethod == OtdrDataFormat.IitSpanDefinitionMethod.PointMeasurementIndexes
                || i.SpanEnd.SpanDefinitionMethod == OtdrDataFormat.IitSpanDefinitionMethod.DataPointsOrPointIndexes;

            if (beginIsDefined && endIsDefined)
            {
                span.BeginIndex = i.SpanBegin.Value;
                // An end given as DataPointsOrPointIndexes is converted through ReverseEvent
                // rather than used directly.
                span.EndIndex = i.SpanEnd.SpanDefinitionMethod == OtdrDataFormat.IitSpanDefinitionMethod.PointMeasurementIndexes ? i.SpanEnd.Value : span.ReverseEvent(i.SpanEnd.Value);
                // An invalid span is reset to defaults; a valid one has its begin set again
                // through SetBeginIndexWithOffset.
                if (!span.IsValid)
                    span.SetSpanDefaults();
                else
                    span.SetBeginIndexWithOffset(i.SpanBegin.Value);
            }
            else
                span.SetSpanDefaults();
        }
    }
}
