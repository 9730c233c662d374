/*
 * Backs a cable-instance file whose body is JSON-serialized CableInstanceParameters. The body is
 * turned into one cached CableInstanceViewModel, built from the prototype cable or module that
 * ProtoCableId names, and that cached view model is the state every other member reads.
 * GenerateSorWrapperAsync measures the next fiber with a GenerateTraceFullTask, writes the
 * returned wavelength measurements into the view model and reloads the file's relations. Save
 * writes the parameters back, then rebuilds the view model from the stored body.
 * EditCableInstanceAsync shows an edit panel, then saves and renames the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AutoMapper;
using Caliburn.Micro;
using Fiberizer.Common;
using FiberizerShared;
using FiberizerWeb.Abstract;
using FiberizerWeb.DocumentManagement.Documents;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.Models;
using FiberizerWeb.LorvarelService;
using FiberizerWeb.Shared.Infrastructure;
using FiberizerWeb.Tasks;
using FiberizerWeb.ViewModels.Dialogs;
using FiberizerWeb.ViewModels.RightPanel;
using FiberizerWeb.ViewModels.RightPanel.CableInstance;
using InventoryProj.Common.PCL.Utils;
using Languages;
using Brasazo.SorExaminer.DomainModel.Sor;

namespace FiberizerWeb.ViewModels.Files
{
	public class CableInstanceFileViewModel : FileViewModel
	{
		/// <summary>
		/// ProtoCableId is looked up in these two prototype maps: found in _cableTypes it is a
		/// whole cable, found in _moduleTypes a single module.
		/// </summary>
		private readonly  Dictionary<Guid, CableType>      _cableTypes  = IoC.Get<InfrastructureProvider>().Infrastructure.Prototypes.CableTypes;
		private readonly  Dictionary<Guid, ModuleType>     _moduleTypes = IoC.Get<InfrastructureProvider>().Infrastructure.Prototypes.ModuleTypes;
		private readonly  CollectionsPanelViewModel        _collectionsPanel = IoC.Get<CollectionsPanelViewModel>();
		private readonly  IMessageBoxService               _messageBoxService = IoC.Get<IMessageBoxService>();
		private readonly  IExceptionHandler                _exceptionHandler = IoC.Get<IExceptionHandler>();
		private readonly  FilesPanelViewModel              _filesPanel = IoC.Get<FilesPanelViewModel>();
		private readonly  DataStore                        _dataStore = IoC.Get<DataStore>();
		private readonly  RightPanelManagerViewModel       _rightPanelManagerViewModel = IoC.Get<RightPanelManagerViewModel>();
		private readonly  ProjectToolbarViewModel          _projectToolbarViewModel = IoC.Get<ProjectToolbarViewModel>();

		public string UserName
		{
			get
			{
				return _projectToolbarViewModel.SelectedProject.Me.UserName;
			}
		}

		/// <summary>
		/// The setter raises IsCable because IsCable is computed from this id and has no field of
		/// its own.
		/// </summary>
		public Guid ProtoCableId
		{
			get
			{
				return _protoCableId;
			}
			set
			{
				_protoCableId = value;
				NotifyOfPropertyChange(() => IsCable);
			}
		}

		/// <summary>
		/// When this is false, EditCableInstanceAsync treats the id as a module type key.
		/// </summary>
		public bool IsCable
		{
			get
			{
				return _cableTypes.ContainsKey(ProtoCableId);
			}
		}

		public override string Filter => throw new NotImplementedException();
		public override string Extension => ".cableinstance";
		public override IKeyEventsProvider KeyEventsProvider => throw new NotImplementedException();

		public override void ReloadFromSource()
		{
			throw new NotImplementedException();
		}

		public override void Discard()
		{
			throw new NotImplementedException();
		}

		public override async Task Save()
		{
			// The order matters. The current parameters are stored first, then the view model is
			// disposed and nulled, so the parameterless initializer does not return the cached
			// instance and instead re-reads the stored body through GetDataAsync.
			await DataStore.Current.UpdateFileBody(Id, _cableInstanceViewModel.CableInstanceParameters.SerializeToBytesJson());
			_cableInstanceViewModel.Dispose();
			_cableInstanceViewModel = null;
			await InitializeCableInstanceViewModelAsync();
		}

		/// <summary>
		/// Keeps only right-side relations whose type is a cable-instance SOR, and of those only
		/// targets that are SorFileViewModel instances.
		/// </summary>
		public override IEnumerable<SorFileViewModel> GetRelatedSor()
		{
			return RightRelations
				.Where(x => RelationTypeEx.ToRelationType(x.Type).IsCableInstanceSor())
				.Select(related =>
				{
					return related.RightFile;
				}).OfType<SorFileViewModel>();
		}
		#region Cable Instance View Model

		/// <summary>
		/// Once a view model is cached, the given bytes are ignored. Otherwise the bytes are
		/// decoded as UTF-8 JSON, the view model is built, and the fiber flagged as next measured
		/// is selected. SingleOrDefault yields null when no fiber is flagged and throws when more
		/// than one is. CanGenerateSorAsync is raised because it returns false until this view
		/// model exists.
		/// </summary>
		public async Task<CableInstanceViewModel> InitializeCableInstanceViewModelAsync(byte[] fileBodyAsBytes)
		{
			if (_cableInstanceViewModel != null)
			{
				return _cableInstanceViewModel;
			}
			var cableInstanceParameters = JsonConverterHelper.Deserialize<CableInstanceParameters>(Encoding.UTF8.GetString(fileBodyAsBytes, 0, fileBodyAsBytes.Length));
			_cableInstanceViewModel = IoC.Get<CableInstanceViewModel>().Initialize(this, cableInstanceParameters, ProtoCableId);
			_cableInstanceViewModel.PrepareNextMeasuredFiber();
			_cableInstanceViewModel.SelectedItem = _cableInstanceViewModel.GetAllFibers().SingleOrDefault(ciFiberVm => ciFiberVm.IsNextMeasuredFiber);
			NotifyOfPropertyChange(() => CanGenerateSorAsync);
			return _cableInstanceViewModel;
		}

		public async Task<CableInstanceViewModel> InitializeCableInstanceViewModelAsync()
		{
			if (_cableInstanceViewModel != null)
			{
				return _cableInstanceViewModel;
			}
			// The stored body is fetched only when no view model is cached yet.
			var byteRes = await GetDataAsync();
			return await InitializeCableInstanceViewModelAsync(byteRes);
		}

		private CableInstanceViewModel _cableInstanceViewModel;
		private Guid _protoCableId;

		public bool CanGenerateSorAsync
		{
			get
			{
				if (_cableInstanceViewModel == null)
				{
					return false;
				}
				// ProtoCableId must be a key of one of the two maps. For a cable with two modules
				// of 12 fibers each, neededCount is 24, and generation stays enabled while fewer
				// than 24 fibers have at least one wavelength measurement.
				var neededCount = _moduleTypes.ContainsKey(ProtoCableId)
					? _moduleTypes[ProtoCableId].Fibers.Count
					: _cableTypes[ProtoCableId].Modules.Sum(x => x.Fibers.Count);
				return _cableInstanceViewModel
					.CableInstanceParameters
					.FiberMeasurements
					.Values
					.Select(x => x.WavelengthMeasurements)
					.Count(x => x != null && x.Any()) < neededCount;
			}
		}

		public async Task GenerateSorAsync()
		{
			// Single requires exactly one fiber flagged as next measured, and the view model must
			// already be initialized.
			await GenerateSorWrapperAsync(() => _cableInstanceViewModel.GetAllFibers().Single(x => x.IsNextMeasuredFiber));
		}

		public async Task GenerateSorWrapperAsync(Func<CiFiberViewModel> getNextMeasuredFiber, bool clearCache = false)
		{
			// Fast mode is switched off for the whole run. The finally block restores the saved
			// value on every exit, including the early returns.
			var isFastModeOn = _cableInstanceViewModel.IsFastModeOn;

			try
			{
				_cableInstanceViewModel.IsFastModeOn = false;

				// A real OTDR must exist among MyInstruments. Otherwise an error is shown and
				// nothing is measured.
				if (!_collectionsPanel.MyInstruments.Children.OfType<OtdrViewModel>().Any(x => x.Model.IsReal))
				{
					await _messageBoxService.ShowError(Strings.IDS_No_Real_OTDR_in_MyInstruments,
						Strings.IDS_No_Real_OTDR_available);
					return;
				}

				var nextMeasuredFiber = getNextMeasuredFiber();
				var fiberKey = nextMeasuredFiber.FiberKey;
				var protoFiber = nextMeasuredFiber.ProtoFiber;
				// For a fiber that already has measurements, each child's SOR file view model is
				// loaded, and the body caches of every file related to those SORs are reset, so a
				// re-measurement does not read old bodies. Any exception there is caught and
				// dropped, so the new measurement still proceeds.
				if (_cableInstanceViewModel.CableInstanceParameters.FiberMeasurements.ContainsKey(fiberKey))
				{
					await _exceptionHandler.RunSafelySave(async () =>
					{
						try
						{
							if (nextMeasuredFiber.Children.Any())
							{
								var fiberWavelengthMeasurements = nextMeasuredFiber.Children.Cast<CiFiberWavelengthMeasurementViewModel>().ToList();
								foreach (var m in fiberWavelengthMeasurements)
								{
									await m.LoadSorFileViewModelAsync();
								}

								fiberWavelengthMeasurements
									.Select(x => x.SorFileViewModel)
									.Where(sorFileVm => sorFileVm != null)
									.SelectMany(sorFileVm => sorFileVm.GetAllRelations())
									.ToList()
									.ForEach(relatedFileVm =>
									{
										relatedFileVm.ResetFileBodyCache();
									});
							}
						}
						catch (Exception)
						{
							// IGNORED
						}
					}, false);
				}

				var nmInConfigureOtdrDialog = FiberNamesInConfigureOtdrDialog.Build(Name, fiberKey);
				var generateTraceFullTask = IoC.Get<GenerateTraceFullTask>();
				generateTraceFullTask.ProtoFiber = protoFiber;
				generateTraceFullTask.CableInstanceFileId = Id;
				generateTraceFullTask.FiberKey = fiberKey;
				generateTraceFullTask.ProposedFileName = nmInConfigureOtdrDialog.ProposedFileName;
				generateTraceFullTask.HeaderSuffix = nmInConfigureOtdrDialog.HeaderSuffix;
				if (clearCache)
				{
					// With clearCache set, the measurement-configuration step of the trace task
					// starts from a cleared cache.
					generateTraceFullTask.ConfigureMeasurementParametersTask.ClearCache();
				}

				var tl1ServiceResult = await generateTraceFullTask.RunAsync();
				// A missing, cancelled or failed result leaves the view model and the relations
				// untouched.
				if (tl1ServiceResult == null
				    || tl1ServiceResult.WasCancelled || tl1ServiceResult.WasException)
				{
					return;
				}

				// Measurements are stored before the next fiber is chosen, so the choice can see
				// this fiber as measured. Relations are reloaded last, so the files panel shows
				// the new SOR files.
				_cableInstanceViewModel.UpdateFiber(fiberKey, tl1ServiceResult.WavelengthMeasurements);
				_cableInstanceViewModel.UpdateNextMeasuredFiber();
				await _exceptionHandler.RunSafelySave(async () =>
				{
					await ReloadRightRelations();
					_filesPanel.LoadRightRelations(this);
				}, false);
			}
			finally
			{
				_cableInstanceViewModel.IsFastModeOn = isFastModeOn;	
			}
		}

		public async Task EditCableInstanceAsync()
		{
			if (_cableInstanceViewModel == null)
			{
				await InitializeCableInstanceViewModelAsync();
			}
			// Report tags are sorted by name. The stored SelectedReportId picks the tag, with the
			// first tag as fallback, or null when there are no tags.
			var reportTags = _collectionsPanel.MyReports.Childs.OrderBy(x => x.Name).ToList();
			var cableInstanceParameters = _cableInstanceViewModel.CableInstanceParameters;
			var vm = await new AddCableInstanceViewModel
			{
				CableInstanceFileId = Id,
				ProtoCable = IsCable ? _cableTypes[ProtoCableId].ProtoCable : _moduleTypes[ProtoCableId].ProtoModule,
				CableInstanceParameters = cableInstanceParameters,
				ReportTags = reportTags,
				SelectedReportTag =
					reportTags.SingleOrDefault(x => x.Id == cableInstanceParameters.CreationParameters.SelectedReportId) ??
					reportTags.FirstOrDefault()
			}.InitialName(Name).InitializeAsync();
			// If the overlap panel returns false, nothing is saved or renamed.
			if (!await _rightPanelManagerViewModel.ShowOverlapRightPanel(vm))
			{
				return;
			}

			await _exceptionHandler.RunSafelySave(async () =>
			{
				// PrepareResult runs before Save, because Save serializes
				// _cableInstanceViewModel.CableInstanceParameters and then rebuilds the view model
				// from the stored body.
				vm.PrepareResult();
				await Save();
				// The rename is applied to both the data store and the files panel, and only when
				// the name actually changed.
				if (Name != vm.Name)
				{
					await _dataStore.Current.RenameFile(Id, vm.Name);
					_filesPanel.OnRenameFile(Id, vm.Name);
				}
			}, false);
		}

		#endregion
		
	}

	/// <summary>
	/// Derives the trace header suffix and the proposed file name from a fiber key of
	/// underscore-separated zero-based indices. Each index is shown one-based, and labels are
	/// paired from the last index backwards. For name "C1" and key "1_4", orderInfos is ["2","5"],
	/// so HeaderSuffix is "C1" plus the translated module label with 2 and the fiber label with 5,
	/// and ProposedFileName is "C1_2_5". For a single-part key only the fiber label appears, and a
	/// non-numeric part makes int.Parse throw.
	/// </summary>
	public struct FiberNamesInConfigureOtdrDialog
	{
		public string HeaderSuffix { get; set; }
		public string ProposedFileName { get; set; }
		public static FiberNamesInConfigureOtdrDialog Build(string cableInstanceName, string fiberKey)
		{
			var orderInfos = fiberKey.Split('_').Select(x => (int.Parse(x) + 1).ToString()).ToArray();
			var moduleNames = new[] {"IDS_Fiber", "IDS_Module"}.Select(s => s.Translate());
			return new FiberNamesInConfigureOtdrDialog
			{
				HeaderSuffix = string.Join(", ",
					new[] {cableInstanceName}
						.Concat(
							moduleNames
								.Zip(orderInfos.AsEnumerable().Reverse(), (x,
									y) => $"{x} {y}").Reverse())),
				ProposedFileName = cableInstanceName + "_" + string.Join("_", orderInfos)
			};
		}
	}
}
