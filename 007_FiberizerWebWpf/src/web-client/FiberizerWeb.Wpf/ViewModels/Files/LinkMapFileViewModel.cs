/*
 * Edits a link map document stored as UTF-8 JSON that deserializes to ApiLinkMap, keeping the last
 * loaded or saved bytes in _source. LoadData fetches the body and builds an editor view model
 * whose class depends on the map's Version. ReloadFromSource and Discard rebuild that editor from
 * _source, and Save serializes the editor back, uploads it and only then updates _source.
 * CreateLinkMap builds a new two-node map with sample events and fiber parameters, and
 * SetLinkMapForPreview wraps a supplied map in preview mode without touching _source.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Caliburn.Micro;
using FiberizerApi.Shared;
using FiberizerApi.Shared.Models.LinkMap;
using FiberizerWeb.DocumentManagement.Documents.VScout;
using InventoryProj.Common.PCL.Utils;
using Newtonsoft.Json;
using Brasazo.OtdrDataFormat;
using SorSerialization = Brasazo.OtdrDataFormat.SorSerialization;
using Brasazo.SorExaminer.DomainModel.Sor;
using SchemeEditor.Infrastucture;

namespace FiberizerWeb.ViewModels.Files
{
    public class LinkMapFileViewModel : FileViewModel
    {
        #region Properties

        /// <summary>
        /// Bytes of the last loaded or saved body; ReloadFromSource and Discard read from here, so
        /// LoadData or Save must have run first.
        /// </summary>
        private byte[] _source;

        public override string Filter => "Oxscout Files (.oxscout)|*.oxscout|All Files (*.*)|*.*";

        public override string Extension => ".lmap";

        public override bool CanEdit => true;

        public LinkMapViewModelBase LinkMapViewModel { get; set; }
        #endregion Properties

        #region Overrides of FileViewModel

        public override async Task LoadData()
        {
            _source = await GetDataAsync();
            LinkMapViewModel = CreateLinkMapViewModel(GetApiLinkMap());
        }

        /// <summary>
        /// Builds the editor straight from the given map, fetching nothing from the DataStore, and
        /// returns this so the call can be chained.
        /// </summary>
        public LinkMapFileViewModel SetLinkMapForPreview(ApiLinkMap apiLinkMap)
        {
            LinkMapViewModel = CreateLinkMapViewModel(apiLinkMap);
            LinkMapViewModel.IsPreviewMode = true;
            return this;
        }

        public override void ReloadFromSource()
        {
            LinkMapViewModel = CreateLinkMapViewModel(GetApiLinkMap());
        }

        public override void Discard()
        {
            // Rebuilding from the saved bytes drops unsaved edits; the new view model is then
            // handed to the files panel before NotifyIsEditing is called on it.
            ReloadFromSource();
            IoC.Get<FilesPanelViewModel>().LoadLinkMap(LinkMapViewModel);
            LinkMapViewModel.NotifyIsEditing();
        }

        public override async Task Save()
        {
            // Uses the shared JSON serializer settings and stores the text as UTF-8 bytes.
            var newJson = JsonConvert.SerializeObject(LinkMapViewModel.ToApiLinkMap(), JsonSettings.SerializerSettings);
            var newData = SorSerialization.Encoding.UTF8.GetBytes(newJson);
            await DataStore.Current.UpdateFileBody(Id, newData);
            // _source is replaced only after the upload returns, so if UpdateFileBody throws, a
            // later Discard still restores the previously saved body.
            _source = newData;
        }
        #endregion Overrides of FileViewModel

        public override IKeyEventsProvider KeyEventsProvider
        {
            get
            {
                throw new NotSupportedException();
            }
        }
        
        public async Task GenerateOxScheme()
        {
            await ShellViewModel.GenerateOxScheme(this);
        }

        public async Task GenerateSor()
        {
            await ShellViewModel.GenerateSor(this);
        }

        #region Static Methods

        public static ApiLinkMap CreateLinkMap()
        {
            // Prefers one standard fiber picked by exact name, compared case-insensitively, and
            // falls back to the first standard fiber. SingleOrDefault throws if more than one
            // fiber has that name, and with no standard fibers at all, fiber is null and
            // Parameters stays null.
            var fiber = SchemeViewModelProvider.StandardFibers.SingleOrDefault(f =>
                            f.Name.Equals("Corning® SMF-28e+", StringComparison.InvariantCultureIgnoreCase)) ??
                        SchemeViewModelProvider.StandardFibers.FirstOrDefault();
            var apiLm = new ApiLinkMap
            {
                Nodes = new System.Collections.Generic.List<ApiLinkMapNode>
                {
                    new ApiLinkMapNode
                    {
                        // Start node: three events at position 0, one for each wavelength 1310,
                        // 1490 and 1550, each carrying a reflectance of type PowerMeter.
                        Type = "linkStart",
                        Events = new System.Collections.Generic.List<ApiLinkMapEvent>
                        {
                            new ApiLinkMapEvent
                            {
                                Position = 0,
                                Wavelength = 1310,
                                PreciseWavelength = 1310,
                                Reflectance = -55.08,
                                ReflectanceType = ApiLinkMapReflectanceType.PowerMeter
                            },
                            new ApiLinkMapEvent
                            {
                                Position = 0,
                                Wavelength = 1490,
                                PreciseWavelength = 1490,
                                Reflectance = -51.29,
                                ReflectanceType = ApiLinkMapReflectanceType.PowerMeter
                            },
                            new ApiLinkMapEvent
                            {
                                Position = 0,
                                Wavelength = 1550,
                                PreciseWavelength = 1550,
                                Reflectance = -51.29,
                                ReflectanceType = ApiLinkMapReflectanceType.PowerMeter
                            }
                        }
                    },
                    new ApiLinkMapNode
                    {
                        Type = "linkEnd",
                        Events = new System.Collections.Generic.List<ApiLinkMapEvent>
                        {
                            new ApiLinkMapEvent
                            {
                                // End node: one event per wavelength whose position equals its
                                // section length, each with its own section loss.
                                Position = 23.5,
                                Wavelength = 1310,
                                PreciseWavelength = 1310,
                                Reflectance = -105.585,
                                ReflectanceType = ApiLinkMapReflectanceType.PowerMeter,
                                SectionLength = 23.5,
                                SectionLoss = 0.509
                            },
                            new ApiLinkMapEvent
                            {
                                Position = 23.49,
                                Wavelength = 1490,
                                PreciseWavelength = 1490,
                                Reflectance = -105.585,
                                ReflectanceType = ApiLinkMapReflectanceType.PowerMeter,
                                SectionLength = 23.49,
                                SectionLoss = 0.294
                            },
                            new ApiLinkMapEvent
                            {
                                Position = 23.49,
                                Wavelength = 1550,
                                PreciseWavelength = 1550,
                                Reflectance = -105.585,
                                ReflectanceType = ApiLinkMapReflectanceType.PowerMeter,
                                SectionLength = 23.49,
                                SectionLoss = 0.291
                            }
                        }
                    }
                },
                Parameters = fiber?.Parameters.OrderBy(kv => kv.Key.Min).Select(kv =>
                {
                    // Fiber parameter entries, ordered by the lower bound of their wavelength
                    // range, each become one parameter set. The wavelength is the midpoint: the
                    // sum is cast to int before integer division by 2, so Min 1260 and Max 1360
                    // give 2620 / 2 = 1310, and an odd sum such as 3101 truncates to 1550.
                    var apiLmParams = new ApiLinkMapParameters
                    {
                        BackscatteringCoeff = kv.Value.BackscatterCoefficient,
                        RefractiveIndex = kv.Value.RefractiveIndex,
                        Wavelength = (int)(kv.Key.Min + kv.Key.Max) / 2
                    };
                    return apiLmParams;
                }).ToList()
            };

            return apiLm;
        }
        #endregion Static Methods

        private LinkMapViewModelBase CreateLinkMapViewModel(ApiLinkMap apiLinkMap)
        {
            // A missing or empty Version counts as 1.0. Versions below 2.10 get LinkMapViewModel
            // and all others LinkMapViewModel2; System.Version compares components as integers, so
            // 2.9 is old and 2.10 is new, although 2.9 is larger as a decimal.
            var version = new Version(string.IsNullOrEmpty(apiLinkMap.Version) ? "1.0" : apiLinkMap.Version);
            var isOldVersion = version < new Version(2, 10);

            if (isOldVersion)
            {
                return new LinkMapViewModel(this, apiLinkMap);
            }

            return new LinkMapViewModel2(this, apiLinkMap);
       }

        private ApiLinkMap GetApiLinkMap()
        {
            // Deserializes _source into ApiLinkMap and passes the result through
            // FixWeldingToSplice before it reaches a view model.
            return _source.DeserializeFromBytesJson<ApiLinkMap>().FixWeldingToSplice();
        }
    }
}
