/*
 * Turns API and graph objects into WPF view models and maps one file type back. The Load methods
 * wrap sorted or concatenated sequences in ObservableCollections for binding. MapPreservingType
 * picks a FileViewModel subclass from the ApiFile Type string and sets its type-specific fields.
 * It then calls FillApiFile for the common fields and, on request, the relations, whose related
 * files are mapped by calling MapPreservingType again. ToApiSorFile converts a SOR view model back
 * into an ApiSorFile.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using AutoMapper;
using FiberizerApi.Shared.Models;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.ViewModels;
using FiberizerWeb.ViewModels.Files;

namespace FiberizerWeb.Models
{
    public static partial class ModelProvider
    {
        /// <summary>
        /// Builds one LocationViewModel per graph location and adds its closures, ODFs and cables
        /// as children that refer back to it. Location.Cables holds keys that are looked up in
        /// graph.Cables.
        /// </summary>
        public static ObservableCollection<LocationViewModel> LoadLocationViewModels(Graph graph)
        {
            // Read once outside the lambda, so every location resolves its cable keys against the
            // same collection.
            var cables = graph.Cables;
            return new ObservableCollection<LocationViewModel>(graph.Locations.Values.Select(location =>
            {
                var locationViewModel = new LocationViewModel(location);

                foreach (var cable in location.Closures.Values)
                    locationViewModel.ClosuresViewModel.Add(new ClosureViewModel(cable, locationViewModel));

                foreach (var odf in location.Odfs.Values)
                    locationViewModel.OdfsViewModel.Add(new OdfViewModel(odf, locationViewModel));

                foreach (var cable in location.Cables.Select(x => cables[x]))
                    locationViewModel.CablesViewModel.Add(new CableViewModel(cable, locationViewModel));
                
                return locationViewModel;
            }).ToList());
        }

        public static ObservableCollection<NetRouteViewModel> LoadNetRouteViewModels(
            IEnumerable<NetRoute> routes)
        {
            // Sorted by Name so the bound list shows routes in name order, not in input order.
            return new ObservableCollection<NetRouteViewModel>(routes.OrderBy(x => x.Name).Select(x => new NetRouteViewModel(x)).ToList());
        }

        public static ObservableCollection<ProtoCableViewModel> LoadProtoCableViewModels(
            IEnumerable<ProtoCable> protoCables)
        {
            return
                new ObservableCollection<ProtoCableViewModel>(
                    protoCables.OrderBy(x => x.Name).Select(x => new ProtoCableViewModel(x)).ToList());
        }

        public static ObservableCollection<ProtoFiberViewModel> LoadProtoFiberViewModels(IEnumerable<ApiFiberType> protoFibers)
        {
            return
                new ObservableCollection<ProtoFiberViewModel>(
                    protoFibers.OrderBy(x => x.Name).Select(x => new ProtoFiberViewModel(x)).ToList());
        }

        public static ObservableCollection<InstrumentViewModel> LoadInstruments(IEnumerable<ApiOtdr> apiOtdrs, IEnumerable<ApiRtu> apiRtus)
        {
            // OTDRs come first, then RTUs, each kept in input order with no sorting; the explicit
            // Concat type parameter lets both subclasses share one element type.
            return new ObservableCollection<InstrumentViewModel>(apiOtdrs.Select(x => new OtdrViewModel(x)).Concat<InstrumentViewModel>(apiRtus.Select(x => new RtuViewModel(x))));
        }

        private static readonly IMapper FiberizerWebMapper = new MapperConfiguration(cfg =>
        {
            cfg.AddProfile<FiberizerWebMappingProfile>();
        }).CreateMapper();

        public static IEnumerable<FileViewModel> MapPreservingType(IEnumerable<ApiFile> apiFiles)
        {
            return apiFiles.Select(apiFile => MapPreservingType(apiFile, true));
        }

        /// <summary>
        /// The Type string chooses the subclass, and the `as` casts expect the object's runtime
        /// type to match it, since a mismatch yields null and the field access then throws. When
        /// includeRelations is false, only the common fields are copied.
        /// </summary>
        public static FileViewModel MapPreservingType(ApiFile apiFile, bool includeRelations)
        {
            FileViewModel viewModel;
            switch (apiFile.Type)
            {
                case "sor":
                    var apiSorFile = apiFile as ApiSorFile;
                    viewModel = new SorFileViewModel
                    {
                        CableId = apiSorFile.CableId,
                        LocationId = apiSorFile.LocationId,
                        NominalWaveLength = apiSorFile.NominalWavelenght?.ToString(CultureInfo.InvariantCulture) ?? String.Empty,
                        IsForeign = apiSorFile.IsForeign.Value,
                        GpsLocation = apiSorFile.Location
                    };
                    break;
                case "bidir":
                    viewModel = new BidirFileViewModel();
                    break;
                case "oxscheme":
                    viewModel = new OxSchemeFileViewModel();
                    break;
                case "compare":
                    viewModel = new CompareManyFileViewModel();
                    break;
                case "pdf":
                    viewModel = new PdfFileViewModel();
                    break;
                case "xlsx":
                    viewModel = new ExcelFileViewModel();
                    break;
                case "cableinstance":
                    viewModel = new CableInstanceFileViewModel
                    {
                        ProtoCableId = (apiFile as ApiCableInstanceFile).ProtoCableId,
                    };
                    break;
                case "jpg":
                    viewModel = new FiberscopeFileViewModel { MpoIndex = (apiFile as ApiFiberscopeFile).MpoIndex };
                    break;
                case "oxlts":
                    viewModel = new OpticalTesterFileViewModel();
                    break;
                case "lmap":
                    viewModel = new LinkMapFileViewModel();
                    break;
                default:
                    // Any Type outside the listed strings, "txt" for example, stops mapping with
                    // NotSupportedException.
                    throw new NotSupportedException("Unsupported file type " + apiFile.Type);
            }

            // Runs after the subclass is built, so the type-specific initializer values and the
            // common fields end up on the same object.
            FillApiFile(viewModel, apiFile, includeRelations);
            return viewModel;
        }

        /// <summary>
        /// Copies id, name, modification date and UI parameters. Relations are assigned only when
        /// includeRelations is true; otherwise the relation properties stay as the view model
        /// constructor left them.
        /// </summary>
        private static void FillApiFile(FileViewModel fileViewModel, ApiFile apiFile, bool includeRelations)
        {
            fileViewModel.Id = apiFile.Id;
            fileViewModel.Name = apiFile.Name;
            fileViewModel.LastModified = apiFile.LastModifiedDate;
            fileViewModel.UiParameters = apiFile.UiParameters;

            if (!includeRelations)
                return;

            // A null relation list becomes an empty list so consumers can iterate without a null
            // check. In left relations the related file sits on the left and this file on the
            // right.
            if (apiFile.LeftRel == null)
                fileViewModel.LeftRelations = new List<RelationModel>();
            else
                fileViewModel.LeftRelations = apiFile.LeftRel.Select(x => new RelationModel
                {
                    Type = x.Type,
                    LeftFile = MapPreservingType(x.File, x.File is ApiSorFile),
                    RightFile = fileViewModel
                }).ToList();

            // Mirror of the left side: this file sits on the left and the related file on the
            // right.
            if (apiFile.RightRel == null)
                fileViewModel.RightRelations = new List<RelationModel>();
            else
                fileViewModel.RightRelations = apiFile.RightRel.Select(x => new RelationModel
                {
                    Type = x.Type,
                    LeftFile = fileViewModel,
                    RightFile = MapPreservingType(x.File, x.File is ApiSorFile)
                }).ToList();
        }

        /// <summary>
        /// Reverse of the SOR branch of MapPreservingType. Relations are not carried back.
        /// </summary>
        public static ApiSorFile ToApiSorFile(this SorFileViewModel sorVm)
        {
            return new ApiSorFile()
            {
                Type = "sor",
                Id = sorVm.Id,
                Name = sorVm.Name,
                LastModifiedDate = sorVm.LastModified,
                UiParameters = sorVm.UiParameters,
                CableId = sorVm.CableId,
                LocationId = sorVm.LocationId,
                NominalWavelenght = String.IsNullOrEmpty(sorVm.NominalWaveLength)
                    ? (int?)null
                    : Int32.Parse(sorVm.NominalWaveLength, CultureInfo.InvariantCulture),
                IsForeign = sorVm.IsForeign,
                Location = sorVm.GpsLocation
            };
        }
    }

    /// <summary>
    /// A typed link between two file view models, keeping the Type byte of the API relation it was
    /// built from.
    /// </summary>
    public class RelationModel
    {
        public byte Type { get; set; }

        public FileViewModel LeftFile { get; set; }

        public FileViewModel RightFile { get; set; }
    }
}
