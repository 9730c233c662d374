/*
 * AutoMapper profile that converts SOR domain objects into OTDR format structures. Landmarks map
 * member by member, with format-specific fields left out. For SorData, the listed block members
 * are skipped by the member mapping and filled in an AfterMap step instead: it delegates to
 * PartsOfSorToOtdr, then overwrites key event loss values and marker positions.
 */
using AutoMapper;
using Brasazo.SorExaminer.DomainModel.Sor;
using Brasazo.SorExaminer.OtdrDataFormat;
using Brasazo.SorExaminer.OtdrDataFormat.Structures;

namespace Brasazo.SorExaminer
{
    public class MappingSorToOtdr : Profile
    {
        #region MappingSorToOtdr

        public MappingSorToOtdr()
        {
            // Ignore makes AutoMapper leave these members untouched and stops configuration
            // validation from reporting them as unmapped.
            CreateMap<MyLandmark, Landmark>()
                .ForMember(dest => dest.NumberOfBytes, opt => opt.Ignore())
                .ForMember(dest => dest.LandmarkSetId, opt => opt.Ignore())
                .ForMember(dest => dest.CrcIndex, opt => opt.Ignore())
                .ForMember(dest => dest.LocationOfFirstWord, opt => opt.Ignore())
                .ForMember(dest => dest.LocationOfSecondWord, opt => opt.Ignore())
                .ForMember(dest => dest.UnitOfDistance, opt => opt.Ignore())
                .ForMember(dest => dest.UtcOffset, opt => opt.Ignore());

            CreateMap<SorData, OtdrDataKnownBlocks>()
                .ForMember(d => d.FixedParameters, opt => opt.Ignore())
                .ForMember(d => d.GeneralParameters, opt => opt.Ignore())
                .ForMember(d => d.DataPoints, opt => opt.Ignore())
                .ForMember(d => d.KeyEvents, opt => opt.Ignore())
                .ForMember(d => d.SupplierParameters, opt => opt.Ignore())
                .ForMember(d => d.IitParameters, opt => opt.Ignore())
                .ForMember(d => d.IitEvents, opt => opt.Ignore())
                .ForMember(d => d.MeasureParameters, opt => opt.Ignore())
                .ForMember(d => d.RftsEvents, opt => opt.Ignore())
                .ForMember(d => d.RftsParameters, opt => opt.Ignore())
                .ForMember(d => d.EmbeddedData, opt => opt.Ignore())
                .ForMember(d => d.LinkParameters, opt => opt.Ignore())
                .ForMember(d => d.MeasureParameters, opt => opt.Ignore())
                .AfterMap((s, d) =>
                {
                    // KeyEvents is ignored by the member mapping, so whatever the null check below
                    // finds comes from this call or from how the destination was constructed; this
                    // call must therefore run first.
                    PartialMappingExtensions.PartsOfSorToOtdr(d, s);

                    // When no key events block exists, the loss values and marker positions are
                    // not written.
                    if (d.KeyEvents != null)
                    {
                        d.KeyEvents.EndToEndLoss = s.EndToEndLoss.Value;
                        d.KeyEvents.OpticalReturnLoss = s.OpticalReturnLoss.Value;

                        // Both marker position sets pass through the same conversion rule.
                        d.KeyEvents.EndToEndMarkerPositions =
                            KeyEventsMappingRules.EelOrOrlToSorFormat(s.EndToEndMarkerPositions);
                        d.KeyEvents.OpticalReturnLossMarkerPositions =
                            KeyEventsMappingRules.EelOrOrlToSorFormat(s.OpticalReturnLossMarkerPositions);
                    }
                });
        }

        #endregion SorToOtdr
    }
}
