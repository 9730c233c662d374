/*
 * Lets the user edit the list of fiber types and then saves the changes to the data store, the
 * shared prototype cache and the collections panel. Callers may first pass in the fiber types
 * currently in use through the fluent CurrentlySelectedProtoFibers method, then call RunAsync.
 * RunAsync marks every fiber type that is referenced by a proto module or passed in as read-only,
 * shows the dialog, and on OK applies new, updated and removed items in that order. The dialog's
 * outcome stays available in Result afterwards.
 */
using FiberizerApi.Shared.Models;
using FiberizerWeb.Abstract;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.ViewModels;
using FiberizerWeb.ViewModels.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FiberizerWeb.Tasks {
	public class EditProtoFiberListTask {
		public EditProtoFiberListTask(InfrastructureProvider infrastructureProvider,
										Caliburn.Micro.IWindowManager windowManager,
										IExceptionHandler exceptionHandler,
										CollectionsPanelViewModel collectionsPanel,
										DataStore dataStore) {
			// Keeps the shared Prototypes instance, so changes made to its FiberTypes dictionary
			// here are visible to every other holder of it.
			_prototypes = infrastructureProvider.Infrastructure.Prototypes;
			_windowManager = windowManager;
			_exceptionHandler = exceptionHandler;
			_collectionsPanel = collectionsPanel;
			_dataStore = dataStore;
		}

		/// <summary>
		/// Optional fluent setter. If it is never called, GetUsedProtoFibers treats the selection
		/// as empty.
		/// </summary>
		public EditProtoFiberListTask CurrentlySelectedProtoFibers(IEnumerable<ApiFiberType> currentlySelectedProtoFibers) {
			_currentlySelectedProtoFibers = currentlySelectedProtoFibers;
			return this;
		}

		public async Task RunAsync() {
			HashSet<Guid> usedProtoFibers = GetUsedProtoFibers();
			ProtoFiberListDialogViewModel vm = Caliburn.Micro.IoC.Get<ProtoFiberListDialogViewModel>();
			vm.ProtoFibers = new System.Collections.ObjectModel.ObservableCollection<ProtoFiberWithAccessRights>(_prototypes.FiberTypes.Values
				.OrderBy(x => x.Name)
				.Select(x => new ProtoFiberWithAccessRights { ProtoFiber = x, IsReadOnly = usedProtoFibers.Contains(x.Id) }));
			// Preselects the first item by name, or null when there are no fiber types.
			vm.SelectedProtoFiber = vm.ProtoFibers.FirstOrDefault();

			await _windowManager.ShowDialogAsync(vm);
			if (vm.IsOkPressed) {
				// Result is set only when OK is pressed, so it stays at its earlier value (null on
				// a fresh instance) after a cancel.
				Result = vm.PrepareResult().Result;
				// Nothing is written when the dialog produced no new, updated or removed items.
				if (!Result.IsAny)
					return;

				await _exceptionHandler.RunSafelySave(async () => {
					foreach (ApiFiberType protoFiber in Result.New) {
						ApiFiberType newProtoFiber = await _dataStore.Current.AddFiberType(protoFiber);
						// Caches the object returned by the store, keyed by its returned Id,
						// rather than the dialog's draft.
						_prototypes.FiberTypes[newProtoFiber.Id] = newProtoFiber;
						_collectionsPanel.AddNewProtoFiber(newProtoFiber, false);
					}

					foreach (ApiFiberType fiberToUpdate in Result.Updated) {
						await _dataStore.Current.UpdateFiberType(fiberToUpdate);
						// Single throws unless exactly one panel child holds this Id, which aborts
						// the remaining saves.
						_collectionsPanel.MyFiberTypes.Childs
							.Single(x => x.ProtoFiber.Id == fiberToUpdate.Id)
							.UpdateProtoFiber(fiberToUpdate);
					}

					if (Result.Removed.Any()) {
						// All removals go to the store in one call before the local cache and
						// panel are changed.
						await _dataStore.Current.DeleteFiberTypes(Result.Removed.Select(x => x.Id).ToList());
						Result.Removed.ForEach(x => _prototypes.FiberTypes.Remove(x.Id));

						FiberizerWeb.ViewModels.StrongCollectionViewModel<ProtoFiberViewModel> myFiberTypes = _collectionsPanel.MyFiberTypes;
						// Matches removed items to panel children using ApiFiberType's default
						// equality. The ToList materializes the matches before RemoveChild changes
						// the Childs collection that the join reads from.
						Result.Removed.Join(myFiberTypes.Childs, x => x, x => x.ProtoFiber, (x, y) => y).ToList()
							.ForEach(x => myFiberTypes.RemoveChild(x));
					}
				}, false);
			}
		}

		public ProtoFiberListDialogViewModel.OperationResult Result { get; private set; }

		/// <summary>
		/// Builds the set of Ids that the dialog must not let the user edit: the children of every
		/// proto module plus the caller's current selection.
		/// </summary>
		private HashSet<Guid> GetUsedProtoFibers() {
			IEnumerable<Guid> currentlySelected = _currentlySelectedProtoFibers != null ? _currentlySelectedProtoFibers.Select(x => x.Id) : Enumerable.Empty<Guid>();
			return new HashSet<Guid>(_prototypes.ProtoModules.Values.SelectMany(x => x.Children)
				.Concat(currentlySelected)
				.Distinct());
		}

		private readonly Prototypes _prototypes;
		private readonly Caliburn.Micro.IWindowManager _windowManager;
		private readonly IExceptionHandler _exceptionHandler;
		private readonly CollectionsPanelViewModel _collectionsPanel;
		private readonly DataStore _dataStore;
		private IEnumerable<ApiFiberType> _currentlySelectedProtoFibers;
	}
}
