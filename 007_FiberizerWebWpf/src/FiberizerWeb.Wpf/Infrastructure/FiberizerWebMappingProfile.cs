/*
 * Configures the AutoMapper conversions between service, API and scheme-editor models and the WPF
 * view models. The OTDR maps carry the most logic. Toward the view model, the JSON text columns
 * are unpacked into lists and the TL1 connection settings into separate properties. The reverse
 * map packs those properties back into JSON. Most other maps copy members by matching names and
 * ignore view-only state such as selection, expansion and parent/child links. Some maps add a
 * conversion rule instead: filters go to and from XML text, fiber wavelengths become ranges, and
 * measurement values are copied only when not set automatically.
 */
using System;
using System.Linq;
using System.ServiceModel;
using AutoMapper;
using AutoMapper.Configuration;
using FiberizerApi.Shared.Models;
using FiberizerShared.Filter;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.LorvarelService;
using FiberizerWeb.ViewModels;
using FiberizerWeb.ViewModels.Api;
using FiberizerWeb.ViewModels.Dialogs;
using FiberizerWeb.ViewModels.Filter;
using FiberizerWeb.ViewModels.MoveDialog;
using FiberizerWeb.ViewModels.RightPanel;
using Fiberizer.Common;
using Newtonsoft.Json;
using ProtoFiberParameterViewModel = FiberizerWeb.ViewModels.Dialogs.ProtoFiberParameterViewModel;
using SchemeEditor.ViewModels;
using SchemeEditorShared.V2;
using InventoryProj.Common.PCL.Utils;
using TagViewModel = FiberizerWeb.ViewModels.TagViewModel;
using Otdr = FiberizerWeb.FiberizerWebDataOperationsService.Otdr;
using Fiber = SchemeEditorShared.V2.Fiber;

namespace FiberizerWeb.Infrastructure
{
    public class FiberizerWebMappingProfile : Profile
    {


        /// <summary>
        /// Each Ignore marks a member that AutoMapper must not fill by name, so configuration
        /// validation does not count it as unmapped. Such a member keeps its default value or is
        /// set later in AfterMap.
        /// </summary>
        public FiberizerWebMappingProfile()
        {
            // Almost every OTDR property the dialog shows is ignored here because it is stored as
            // serialized text on the service model. AfterMap fills these properties after the
            // members that match by name have been copied.
            CreateMap<Otdr, OtdrManageViewModel>()
                .ForMember(x => x.IsNotifying, opt => opt.Ignore())
                .ForMember(x => x.HeaderId, opt => opt.Ignore())
                .ForMember(x => x.OkTextId, opt => opt.Ignore())
                .ForMember(x => x.SelectedLres, opt => opt.Ignore())
                .ForMember(x => x.SelectedLmax, opt => opt.Ignore())
                .ForMember(x => x.SelectedTp, opt => opt.Ignore())
                .ForMember(x => x.SelectedWavelengthParameter, opt => opt.Ignore())
                .ForMember(x => x.CanOk, opt => opt.Ignore())
                .ForMember(x => x.InnerFiberLengthInMetersViewModel, opt => opt.Ignore())
                .ForMember(x => x.MaxNumberOfSamplingPointsViewModel, opt => opt.Ignore())
                .ForMember(x => x.MainframeIdViewModel, opt => opt.Ignore())
                .ForMember(x => x.OpticalModuleSerialNumberViewModel, opt => opt.Ignore())
                .ForMember(x => x.Parameters, opt => opt.Ignore())
                .ForMember(x => x.Lmaxs, opt => opt.Ignore())
                .ForMember(x => x.LmaxsViewModel, opt => opt.Ignore())
                .ForMember(x => x.Lress, opt => opt.Ignore())
                .ForMember(x => x.LressViewModel, opt => opt.Ignore())
                .ForMember(x => x.Tps, opt => opt.Ignore())
                .ForMember(x => x.TpsViewModel, opt => opt.Ignore())
                .ForMember(x => x.AlreadyUsedOtdrNames, opt => opt.Ignore())
                .ForMember(x => x.IsReal, opt => opt.Ignore())
                .ForMember(x => x.ServerAddress, opt => opt.Ignore())
                .ForMember(x => x.ServerAddressViewModel, opt => opt.Ignore())
                .ForMember(x => x.ServerPort, opt => opt.Ignore())
                .ForMember(x => x.ServerPortViewModel, opt => opt.Ignore())
                .ForMember(x => x.ConnTypes, opt => opt.Ignore())
                .ForMember(x => x.ConnType, opt => opt.Ignore())
                .ForMember(x => x.PortNameOrHost, opt => opt.Ignore())
                .ForMember(x => x.PortNameOrHostViewModel, opt => opt.Ignore())
                .ForMember(x => x.PortSpeedOrPortNumber, opt => opt.Ignore())
                .ForMember(x => x.TL1IsOnTheServer, opt => opt.Ignore())
                .ForMember(x => x.LmaxToResolutions, opt => opt.Ignore())
                .ForMember(x => x.LmaxToResolutions, opt => opt.Ignore())
                .AfterMap(
                    (source, destination) =>
                    {
                        // The source must hold a JSON list of wavelength parameters. The result is
                        // wrapped in an ObservableCollection so the dialog can bind to it and see
                        // items being added or removed.
                        destination.Parameters =
                            new System.Collections.ObjectModel.ObservableCollection<WavelengthParameterViewModel>(
                                JsonConvert.DeserializeObject<System.Collections.Generic.List<WavelengthParameterViewModel>>(
                                    source.Parameters));


                        // Lmaxs, Lress and Tps are plain JSON arrays. Lmaxs and Lress hold doubles
                        // and Tps holds ints, for example "[1.5,2]" becomes a list of two doubles.
                        destination.Lmaxs = JsonConvert.DeserializeObject<System.Collections.Generic.List<double>>(source.Lmaxs);
                        destination.Lress = JsonConvert.DeserializeObject<System.Collections.Generic.List<double>>(source.Lress);
                        destination.Tps = JsonConvert.DeserializeObject<System.Collections.Generic.List<int>>(source.Tps);

                        RealOtdrTl1ServiceParameters dbOpticalTapParameter;
                        if(string.IsNullOrEmpty(source.RealOtdrTl1ServiceParameters))
                        {
                            dbOpticalTapParameter= new RealOtdrTl1ServiceParameters()
                            {
                                TraceClientParameters = new RealOtdrTl1ServiceParameters.ServerParameters()
                                {
                                    Address = "127.0.0.1",
                                    Port = Convert.ToInt32("2323")
                                },
                                ConnDevInitParameters = new RealOtdrTl1ServiceParameters.CommandParameters()
                                {
                                    ConnType = RealOtdrTl1ServiceParameters.ConnTypes.Ethernet,
                                    PortNameOrHost = "OP-2-3/350-1 #81114",
                                    PortSpeedOrPortNumber = null
                                }
                            };
                        }
                        else
                        {
                            // Stored settings are read with JsonConverterHelper, which is the same
                            // helper the reverse map uses to write them.
                            dbOpticalTapParameter = JsonConverterHelper.Deserialize<RealOtdrTl1ServiceParameters>(source.RealOtdrTl1ServiceParameters);
                        }


                        // The nested settings object is flattened into separate view-model
                        // properties so the dialog can edit each one.
                        destination.ServerAddress = dbOpticalTapParameter.TraceClientParameters.Address;
                        destination.ServerPort = dbOpticalTapParameter.TraceClientParameters.Port;
                        destination.SetTL1IsOnTheServer((destination.ServerAddress == "127.0.0.1" || destination.ServerAddress == "localhost") && destination.ServerPort == 2323);
                        destination.ConnType = dbOpticalTapParameter.ConnDevInitParameters.ConnType;
                        destination.PortNameOrHost = dbOpticalTapParameter.ConnDevInitParameters.PortNameOrHost;
                        destination.PortSpeedOrPortNumber = dbOpticalTapParameter.ConnDevInitParameters.PortSpeedOrPortNumber;
                        destination.LmaxToResolutions = dbOpticalTapParameter.LmaxToResolutions;
                        // IsReal is among the ignored members, so it has to be copied here
                        // explicitly.
                        destination.IsReal = source.IsReal;
                    });

            // The reverse direction rebuilds the serialized columns from the view model.
            // ExtensionData belongs to the service contract type and has no counterpart in the
            // view model. TL1IsOnTheServer is not written back because it is always recomputed
            // from the address and port on load.
            CreateMap<OtdrManageViewModel, Otdr>()
                .ForMember(x => x.Parameters, opt => opt.Ignore())
                .ForMember(x => x.Lmaxs, opt => opt.Ignore())
                .ForMember(x => x.Lress, opt => opt.Ignore())
                .ForMember(x => x.Tps, opt => opt.Ignore())
                .ForMember(x => x.ExtensionData, opt => opt.Ignore())
                .ForMember(x => x.RealOtdrTl1ServiceParameters, opt => opt.Ignore())
                .AfterMap((source, destination) =>
                {

                    // The parameters are sorted by Wavelength and reduced to four fields before
                    // serializing. Any other data on WavelengthParameterViewModel is therefore not
                    // saved, and reloading fills only these four fields.
                    destination.Parameters = JsonConvert.SerializeObject(source.Parameters
                        .OrderBy(wp => wp.Wavelength)
                        .Select(wp => new { Wavelength = wp.Wavelength, DynamicRange = wp.DynamicRange, MinAttenuationDeadZone = wp.MinAttenuationDeadZone, OpticalConnectorType = wp.OpticalConnectorType }));
                    // The lists are written back in the same JSON array form that the forward map
                    // reads.
                    destination.Lmaxs = JsonConvert.SerializeObject(source.Lmaxs);
                    destination.Lress = JsonConvert.SerializeObject(source.Lress);
                    destination.Tps = JsonConvert.SerializeObject(source.Tps);

                    // A complete settings object is always written, even when the OTDR originally
                    // had none stored. A load-then-save round trip of such an OTDR therefore
                    // stores the default values created during loading.
                    var dbOpticalTapParameter = new RealOtdrTl1ServiceParameters()
                    {
                        TraceClientParameters = new RealOtdrTl1ServiceParameters.ServerParameters()
                        {
                            Address = source.ServerAddress,
                            Port = source.ServerPort
                        },
                        ConnDevInitParameters = new RealOtdrTl1ServiceParameters.CommandParameters()
                        {
                            ConnType = source.ConnType,
                            PortNameOrHost = source.PortNameOrHost,
                            PortSpeedOrPortNumber = source.PortSpeedOrPortNumber
                        },
                        LmaxToResolutions = source.LmaxToResolutions
                    };

                    // The settings are written with JsonConverterHelper so the forward map can
                    // read them back with its matching Deserialize call.
                    destination.RealOtdrTl1ServiceParameters = JsonConverterHelper.Serialize(dbOpticalTapParameter);

                });

            

            // A tag collection is mapped onto a checkable tag by name only. The tree links and the
            // check and selection state are ignored, so they are left for the caller to build.
            CreateMap<StrongCollectionViewModel<TagViewModel>, CheckableTagViewModel>()
                .ForMember(dest => dest.Children, opt => opt.Ignore())
                .ForMember(dest => dest.IsChecked, opt => opt.Ignore())
                .ForMember(dest => dest.IsSelected, opt => opt.Ignore())
                .ForMember(dest => dest.Parent, opt => opt.Ignore())
                .ForMember(dest => dest.SourceCollection, opt => opt.Ignore());

            // This map applies the same rules as the collection map above, but to a single tag.
            CreateMap<TagViewModel, CheckableTagViewModel>()
                .ForMember(dest => dest.Children, opt => opt.Ignore())
                .ForMember(dest => dest.IsChecked, opt => opt.Ignore())
                .ForMember(dest => dest.IsSelected, opt => opt.Ignore())
                .ForMember(dest => dest.Parent, opt => opt.Ignore())
                .ForMember(dest => dest.SourceCollection, opt => opt.Ignore());

            // Filter parameters are stored as XML text. These two converters let any map that
            // meets a FilterParameters/string member pair go through ToXmlString and
            // ToFilterParameters.
            CreateMap<FilterParameters, string>().ConvertUsing(filter => filter.ToXmlString());
            CreateMap<string, FilterParameters>().ConvertUsing(xmlString => xmlString.ToFilterParameters());

            // Parameters is filled from Body. Tree and shell state is ignored and left for the
            // view to set.
            CreateMap<Filter, FilterViewModel>()
                .ForMember(dest => dest.Parameters, opt => opt.MapFrom(source => source.Body))
                .ForMember(dest => dest.Children, opt => opt.Ignore())
                .ForMember(dest => dest.IsExpanded, opt => opt.Ignore())
                .ForMember(dest => dest.Shell, opt => opt.Ignore())
                .ForMember(dest => dest.StartupVisibility, opt => opt.Ignore())
                .ForMember(dest => dest.IsNotifying, opt => opt.Ignore())
                .ForMember(dest => dest.IsSelected, opt => opt.Ignore());

            // API server models

            CreateMap<FiberizerApi.Shared.Models.ApiFiberType, SchemeEditorShared.V2.Fiber>()
                .ForMember(d => d.Length, opt => opt.Ignore())
                .ForMember(d => d.Id, opt => opt.Ignore())
                .ForMember(d => d.Name, opt => opt.MapFrom(source => source.Name))
                .ForMember(d => d.OriginalElement, opt => opt.Ignore())
                .ForMember(dest => dest.SelectedType, opt => opt.MapFrom(source => string.IsNullOrEmpty(source.Name) ? "Custom" : source.Name))
                .ForMember(dest => dest.Parameters, opt => opt.Ignore())
                .AfterMap((source, destination) =>
                {
                    // The fiber's parameters start empty here and are filled in AfterMap, one
                    // entry per API wavelength. Each key is a range centered on the wavelength and
                    // 20 wide, so a wavelength of 1550 gets the range 1540 to 1560.
                    foreach (var wp in ProtoFiberParameterViewModel.FromApiFiberParams(source.Parameters))
                    {
                        var wavelengthRange = new WavelengthRange(wp.Wavelength - 10d, wp.Wavelength + 10d);
                        // Only attenuation, backscatter coefficient and refractive index are
                        // copied into each wavelength entry.
                        destination.Parameters.Add(new WavelengthRange(wavelengthRange.Min, wavelengthRange.Max),
                            new Fiber.WavelengthParameters()
                            {
                                Attenuation = wp.Attenuation,
                                BackscatterCoefficient = wp.BackscatterCoefficient,
                                RefractiveIndex = wp.RefractiveIndex
                            });
                    }
                });

            // When IsSetAutomatically is true, the six measurement values are skipped and the
            // destination keeps whatever it already held, or its defaults if it is new. Only the
            // flag and other name-matched members are copied in that case.
            CreateMap<MeasurementParametersViewModel, LorvarelService.MeasurementParameters>()
                .ForMember(x => x.ExtensionData, opt => opt.Ignore())
                .ForMember(dest => dest.AveragingTime, opt => opt.Condition(src => !src.IsSetAutomatically))
                .ForMember(dest => dest.BackscatterCoefficient, opt => opt.Condition(src => !src.IsSetAutomatically))
                .ForMember(dest => dest.DistanceRange, opt => opt.Condition(src => !src.IsSetAutomatically))
                .ForMember(dest => dest.PulseWidth, opt => opt.Condition(src => !src.IsSetAutomatically))
                .ForMember(dest => dest.RefractiveIndex, opt => opt.Condition(src => !src.IsSetAutomatically))
                .ForMember(dest => dest.SamplingResolution, opt => opt.Condition(src => !src.IsSetAutomatically));

            // This map applies the same automatic-setting rule as above, but for the scheme
            // editor's measurement parameters.
            CreateMap<MeasurementParametersViewModel, SchemeEditorShared.V2.MeasurementParameters>()
                .ForMember(dest => dest.AveragingTime, opt => opt.Condition(src => !src.IsSetAutomatically))
                .ForMember(dest => dest.BackscatterCoefficient, opt => opt.Condition(src => !src.IsSetAutomatically))
                .ForMember(dest => dest.DistanceRange, opt => opt.Condition(src => !src.IsSetAutomatically))
                .ForMember(dest => dest.PulseWidth, opt => opt.Condition(src => !src.IsSetAutomatically))
                .ForMember(dest => dest.RefractiveIndex, opt => opt.Condition(src => !src.IsSetAutomatically))
                .ForMember(dest => dest.SamplingResolution, opt => opt.Condition(src => !src.IsSetAutomatically));

            // This map copies scheme-editor measurement parameters to the service type by name,
            // without a condition. ExtensionData is ignored because only the service contract type
            // has it.
            CreateMap<SchemeEditorShared.V2.MeasurementParameters, LorvarelService.MeasurementParameters>()
                .ForMember(x => x.ExtensionData, opt => opt.Ignore());

            // IsLocalProject, FileSystemPath and Me exist only on the view model, so a project
            // that arrives from the API leaves them at their defaults.
            CreateMap<FiberizerApi.Shared.Models.ApiProject, ApiProjectViewModel>()
                .ForMember(m => m.Me, opt => opt.Ignore())
                .ForMember(m => m.IsNotifying, opt => opt.Ignore())
                .ForMember(m => m.IsLocalProject, opt => opt.Ignore())
                .ForMember(m => m.FileSystemPath, opt => opt.Ignore());

            // The reverse project map copies every matching member by name, with no extra rules.
            CreateMap<ApiProjectViewModel, FiberizerApi.Shared.Models.ApiProject>();

            // API reports become tree nodes. Children, the report view model and visibility state
            // are ignored and left for the caller to fill in.
            CreateMap<ApiReport, ReportTagViewModel>()
                .ForMember(dest => dest.Children, opt => opt.Ignore())
                .ForMember(dest => dest.IsExpanded, opt => opt.Ignore())
                .ForMember(dest => dest.ReportViewModel, opt => opt.Ignore())
                .ForMember(dest => dest.StartupVisibility, opt => opt.Ignore())
                .ForMember(dest => dest.IsNotifying, opt => opt.Ignore())
                .ForMember(dest => dest.IsSelected, opt => opt.Ignore())
                .ForMember(dest => dest.IsEnabled, opt => opt.Ignore());
        }
    }
}
