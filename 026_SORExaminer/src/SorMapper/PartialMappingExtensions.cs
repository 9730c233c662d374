/*
 * Copies data between parsed OTDR file blocks and the SorData model in both directions, using one
 * AutoMapper instance built once from two partial profiles. OtdrToSorAfterMap fills SorData from
 * the blocks, adds landmarks and the first pulse width, then runs event fix-ups; PartsOfSorToOtdr
 * writes SorData back into the blocks.
 */
using AutoMapper;
using Brasazo.SharedCommons;
using Brasazo.SorExaminer.DomainModel.Sor;
using Brasazo.SorExaminer.OtdrDataFormat;
using Brasazo.SorExaminer.OtdrDataFormat.Structures;

namespace Brasazo.SorExaminer
{
    public static class PartialMappingExtensions
    {
        static IMapper mapper;
        static PartialMappingExtensions()
        {
            var config = new MapperConfiguration(cfg => 
            {
                // Methods are never used as mapping sources, so only properties and fields are
                // matched.
                cfg.ShouldMapMethod = _ => false;
                cfg.AddProfile<PartialOtdrToSorMappingProfile>();
                cfg.AddProfile<PartialSorToOtdrMappingProfile>();
            });
            mapper = config.CreateMapper();
        }

        public static void OtdrToSorAfterMap(this SorData d, OtdrDataKnownBlocks s)
        {
            if(s.KeyEvents != null)
            {
                d.OpticalReturnLoss = (Db)s.KeyEvents.OpticalReturnLoss;
            }

            // Missing blocks fall back to defaults, so the mapped SorData properties still get
            // values; the IIT block has no Default, so a new instance is used.
            mapper.Map(s.FixedParameters ?? FixedParametersBlock.Default, d);
            mapper.Map(s.GeneralParameters ?? GeneralParametersBlock.Default, d);
            mapper.Map(s.SupplierParameters ?? SupplierParametersBlock.Default, d);
            mapper.Map(s.IitParameters ?? new IitParametersBlock(), d);

            if(s.LinkParameters != null)
            {
                foreach (var lm in s.LinkParameters.LandmarkBlocks)
                {
                    d.Landmarks.Add(mapper.Map<Landmark, MyLandmark>(lm));
                }
            }

            double w = 0.0;
            if(s.FixedParameters != null)            
            {
                // Only the first pulse width is kept, so PulseWidths must hold at least one entry.
                w = s.FixedParameters.PulseWidths[0];
            }
            d.FixedParametersPulseWidth = w;
            // These run after all mapping so they see the fully populated SorData.
            KeyEventsMappingRules.FixEventsAttenuation(d);
            KeyEventsMappingRules.FixEndOfFiberRightShoulder(d);
            d.EnableSyncronizer();
        }

        public static void PartsOfSorToOtdr(this OtdrDataKnownBlocks dest, SorData source)
        {
            dest.FixedParameters = mapper.Map(source, dest.FixedParameters ?? new FixedParametersBlock());
            dest.GeneralParameters = mapper.Map(source, dest.GeneralParameters ?? new GeneralParametersBlock());
            dest.SupplierParameters = mapper.Map(source, dest.SupplierParameters ?? new SupplierParametersBlock());
            // Unlike the other three blocks, an absent IIT block stays null instead of being
            // created.
            dest.IitParameters = dest.IitParameters == null ? null : mapper.Map(source, dest.IitParameters);
            dest.KeyEvents = mapper.Map(source.KeyEvents, dest.KeyEvents);
        }
        
    }
}
