/*
 * Keeps the collection tree view models in step with the data store. The dialog methods gather and
 * check names from the user, then call store-backed overloads. Each of those awaits
 * _dataStore.Current and only then applies the change locally through the matching On* method. The
 * On* methods can also be called on their own to apply a change to the tree with no store call.
 * They all resolve view models by id through _collectionsCache, which LoadCollections fills, and
 * they keep root-level items in _collectionsPanel.MyTags.Childs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using FiberizerApi.Shared.Models;
using InventoryProj.Common.PCL.Utils;
using Fiberizer.Common;
using Languages;
using FiberizerWeb.Abstract;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.Utils;
using System.Collections.ObjectModel;
using FiberizerWeb.ViewModels.Dialogs;
using FiberizerWeb.ViewModels.MoveDialog;

namespace FiberizerWeb.ViewModels.UIOps {
	public class CollectionOperations {
		private readonly DataStore _dataStore;
		/// <summary>
		/// Id-keyed lookup of the loaded tag view models. OnMoveCollection and OnUpdateCollection
		/// use the result of Get directly, so they expect an entry for the ids they receive.
		/// </summary>
		private readonly CollectionViewModelCache<TagViewModel> _collectionsCache = new CollectionViewModelCache<TagViewModel>();
		private readonly CollectionsPanelViewModel _collectionsPanel;
		private readonly IWindowManager _windowManager;
		private readonly IExceptionHandler _exceptionHandler;
		private readonly IMessageBoxService _messageBoxService;
		private readonly IApplicationLogger _applicationLogger;


		public CollectionOperations(DataStore dataStore, CollectionsPanelViewModel collectionsPanel, IWindowManager windowManager, IExceptionHandler exceptionHandler, IMessageBoxService messageBoxService, IApplicationLogger applicationLogger) {
			_dataStore = dataStore;
			_collectionsPanel = collectionsPanel;
			_windowManager = windowManager;
			_exceptionHandler = exceptionHandler;
			_messageBoxService = messageBoxService;
			_applicationLogger = applicationLogger;
		}

		public async Task AddCollection() {
			// Names come from the children of the selected collection, or from the root level when
			// the selection is not a TagViewModel, so the proposed name and the duplicate rule
			// apply to the level where the new collection is created.
			var existingCollectionsNames = GetCollectionUsedNamesOnCurrentLevel(_collectionsPanel.SelectedCollection);
			var recommendedName = NewCollectionNameAlgoritm.GenerateNewName(Strings.IDS_ProposeCollectionName, existingCollectionsNames, autoAdd: false);
			var newTagDialogViewModel = new NewDialogViewModel(Strings.IDS_Create_collection, recommendedName)
				.AddNameValidationRule(new NameProhibitedSymbolRule())
				.AddNameValidationRule(new NameProhibitedOnWindowsRule())
				.AddNameValidationRule(new NameAlreadyUsedRule(existingCollectionsNames));
			await _windowManager.ShowDialogAsync(newTagDialogViewModel);

			if (newTagDialogViewModel.IsOkPressed) {
				await _exceptionHandler.RunSafelySave(async () => {
					// A selection that is not a tag gives a null parent id, which adds the
					// collection at the root.
					var parentCollection = _collectionsPanel.SelectedCollection as TagViewModel;
					_applicationLogger.Information("Adding collection {@newCollection} inside {@parentCollection}", newTagDialogViewModel.Name, parentCollection?.Name);
					await AddCollection(newTagDialogViewModel.Name, parentCollection?.Id, select: true);
				});
			}
		}

		public async Task DeleteCollection(TagViewModel collectionVm) {
			var userReallyWantsToDeleteTag = await _messageBoxService.AskDelete(string.Format(Strings.IDS_Are_you_sure_you_want_to_delete_X, collectionVm.Name), Strings.IDS_Remove_collection);
			if (!userReallyWantsToDeleteTag) {
				return;
			}
			_applicationLogger.Information("Deleting {@collection}", collectionVm.Name);
			// Passes the task of the id overload, which deletes on the store and then removes the
			// whole subtree locally.
			await _exceptionHandler.RunSafelySave(DeleteCollection(collectionVm.Id));
		}

		public async Task MoveCollection(TagViewModel collectionVm) {
			var moveToVm = new MoveToDialogViewModel(Strings.IDS_Move_collection) {
				Collections = new[] { CheckableTagViewModelConverter.ConvertRecursivelySkipping(_collectionsPanel.MyTags, x => x.Id == collectionVm.Id) },
			};
			await _windowManager.ShowDialogAsync(moveToVm);
			if (!moveToVm.IsOkPressed) {
				return;
			}
			// A selection with Guid.Empty stands for the root and is mapped to a null parent id,
			// matching Parent?.Id of a root item.
			var moveToCollectionId = moveToVm.SelectedCollection.Id == Guid.Empty ? (Guid?)null : moveToVm.SelectedCollection.Id;
			// Moving to the current parent does nothing; for example, a root item moved to the
			// root compares null with null.
			if (moveToCollectionId == collectionVm.Parent?.Id) {
				return;
			}
			string newCollectionName = null;
			var existingCollectionsNames = moveToVm.SelectedCollection.Children.Select(x => x.Name).ToList();
			// On a name clash in the target, the user must choose another name; cancelling this
			// dialog cancels the whole move.
			if (NewCollectionNameAlgoritm.IsNameUsed(collectionVm.Name, existingCollectionsNames)) {
				var nameVm = new NewDialogViewModel(Strings.IDS_Collection_name_exist, NewCollectionNameAlgoritm.GenerateNewName(collectionVm.Name, existingCollectionsNames, autoAdd: false))
					.AddNameValidationRule(new NameProhibitedSymbolRule())
					.AddNameValidationRule(new NameProhibitedOnWindowsRule())
					.AddNameValidationRule(new NameAlreadyUsedRule(existingCollectionsNames));
				await _windowManager.ShowDialogAsync(nameVm);
				if (!nameVm.IsOkPressed) {
					return;
				}
				newCollectionName = nameVm.Name;
			}
			await _exceptionHandler.RunSafelySave(async () => {
				await MoveCollection(collectionVm, moveToCollectionId, newCollectionName);
				// Selects by id because the move replaces the view model instance.
				_collectionsPanel.SelectAndExpandCollection(collectionVm.Id);
			});
		}

		public async Task RenameCollection(TagViewModel collectionVm) {
			var existingCollectionsNames = GetCollectionUsedNamesOnCurrentLevel(collectionVm.Parent);
			// The collection's own current name is removed so that keeping it unchanged still
			// passes the duplicate rule.
			existingCollectionsNames.Remove(collectionVm.Name);

			var renameTagDialogViewModel = new RenameDialogViewModel(Strings.IDS_Rename_collection, collectionVm.Name)
				.AddNameValidationRule(new NameProhibitedSymbolRule())
				.AddNameValidationRule(new NameProhibitedOnWindowsRule())
				.AddNameValidationRule(new NameAlreadyUsedRule(existingCollectionsNames))
				.Initialize();
			await _windowManager.ShowDialogAsync(renameTagDialogViewModel);

			if (renameTagDialogViewModel.IsOkPressed) {
				_applicationLogger.Information("Renaming collection {@oldName} -> {@newName}", collectionVm.Name, renameTagDialogViewModel.Name);
				await _exceptionHandler.RunSafelySave(RenameCollection(collectionVm, renameTagDialogViewModel.Name));
			}
		}

		/// <summary>
		/// The store call comes first; if it throws, the local tree is left unchanged.
		/// </summary>
		public async Task<TagViewModel> AddCollection(string name, Guid? parentTagId, bool select) {
			var apiCollection = await _dataStore.Current.AddCollection(name, parentTagId);
			return OnAddCollection(apiCollection, select);
		}

		public void OnAddCollections(List<ApiCollection> apiCollections) {
			foreach (var apiCollection in apiCollections) {
				OnAddCollection(apiCollection, select: false);
			}
		}

		public TagViewModel OnAddCollection(ApiCollection apiCollection, bool select) {
			var parentId = apiCollection.ParentId;
			// The parent must already be cached. It is passed in so the type choice can see the
			// Jobs ancestry.
			var tagVm = CteateTagOrJobOrJobCableViewModel(apiCollection, parentId.HasValue ? _collectionsCache.Get(parentId.Value) : null);
			_collectionsCache.Add(tagVm);

			var collection = parentId.HasValue ? _collectionsCache.Get(parentId.Value).Childs : _collectionsPanel.MyTags.Childs;
			// Inserts into the sibling list in natural name order rather than appending.
			collection.AddSorted(tagVm, CollectionViewModel.NaturalNameComparer);
			if (select) {
				_collectionsPanel.SelectAndExpandCollection(tagVm.Id);
			}
			return tagVm;
		}

		public async Task DeleteCollection(Guid collectionId) {
			await _dataStore.Current.DeleteCollection(collectionId);
			OnDeleteCollection(collectionId);
		}

		public void OnDeleteCollection(Guid collectionId) {
			// An unknown id returns early, so deleting an id that is already gone does nothing.
			var tagVm = _collectionsCache.Get(collectionId);
			if (tagVm == null) {
				return;
			}
			_collectionsCache.Remove(collectionId);

			var parent = tagVm.Parent;
			// Takes a snapshot, because each recursive call removes the child from tagVm.Childs
			// while the loop runs.
			var subcollections = tagVm.Childs.ToList();
			foreach (var subcollection in subcollections) {
				OnDeleteCollection(subcollection.Id);
			}

			if (parent == null) {
				_collectionsPanel.MyTags.RemoveChild(tagVm);
			} else {
				parent.Childs.Remove(tagVm);
			}
		}

		public async Task RenameCollection(TagViewModel tagVm, string name) {
			await _dataStore.Current.RenameCollection(tagVm.Id, name);
			OnRenameCollection(tagVm, name);
		}

		public void OnRenameCollection(TagViewModel tagVm, string newName) {
			// if I want to rename root tag to Jobs, then it can change its type (from TagViewModel to JobsTagViewModel). I have to recreate its VM.
			if (tagVm.Parent == null && newName?.EqualsOrdinalIgnoreCase("Jobs") == true) {
				// Renaming a root tag to "jobs" in any casing stores the exact name "Jobs" on the
				// recreated view model.
				RecreateTagBecauseItsTypeMayHaveChanged(null, null, tagVm, newName: "Jobs");
			} else {
				tagVm.Name = newName;
				var collection = tagVm.Parent == null ? _collectionsPanel.MyTags.Childs : tagVm.Parent.Childs;
				// Moves the renamed item to its new sorted position among its siblings.
				collection.UpdatePosition(tagVm, CollectionViewModel.NaturalNameComparer);
			}
		}

		public async Task MoveCollection(TagViewModel tagVm, Guid? parentId, string newName) {
			await _dataStore.Current.MoveCollection(tagVm.Id, parentId, newName);

			// Rename is applied before the move so that the recreation reads the new tag.Name.
			if (newName != null) {
				OnRenameCollection(tagVm, newName);
			}
			OnMoveCollection(tagVm.Id, parentId);
		}

		public void OnMoveCollection(Guid collectionId, Guid? parentId) {
			var tagVm = _collectionsCache.Get(collectionId);
			// The old parent is read before recreation replaces the instance.
			var oldParent = tagVm.Parent;
			RecreateTagBecauseItsTypeMayHaveChanged(oldParent?.Id, parentId, tagVm);
		}

		private void RecreateTagBecauseItsTypeMayHaveChanged(Guid? oldParentId, Guid? newParentId, TagViewModel tag, string newName = null) {
			var oldParentCollection = oldParentId.HasValue ? _collectionsCache.Get(oldParentId.Value).Childs : _collectionsPanel.MyTags.Childs;
			oldParentCollection.Remove(tag);

			// Builds a new instance under the new parent so the type is chosen again; for example,
			// moving into a child of root "Jobs" yields a JobCableTagViewModel.
			var newTagVm = CteateTagOrJobOrJobCableViewModel(new ApiCollection { Id = tag.Id, Name = newName ?? tag.Name }, newParentId.HasValue ? _collectionsCache.Get(newParentId.Value) : null);
			
			// copy children
			foreach (var child in tag.Childs) {
				// The children are reparented and the same Childs collection is shared, so the
				// subtree is kept as is; the types of the children are not chosen again.
				child.Parent = newTagVm;
			}
			newTagVm.Childs = tag.Childs;
			// Remove then Add swaps the cached entry for this id over to the new instance.
			_collectionsCache.Remove(newTagVm.Id);
			_collectionsCache.Add(newTagVm);

			var targetState = newParentId.HasValue ? _collectionsCache.Get(newParentId.Value).Childs : _collectionsPanel.MyTags.Childs;
			targetState.AddSorted(newTagVm, CollectionViewModel.NaturalNameComparer);
		}

		public void OnUpdateCollection(ApiCollection apiCollection) {
			var tagVm = _collectionsCache.Get(apiCollection.Id);
			// The rename runs before the move so that the recreated view model gets the new name.
			if (apiCollection.Name != tagVm.Name) {
				// rename
				OnRenameCollection(tagVm, apiCollection.Name);
			}
			// Root items have a null parent and a null ParentId, so these compare equal and no
			// move is made.
			if (tagVm.Parent?.Id != apiCollection.ParentId) {
				// move
				OnMoveCollection(apiCollection.Id, apiCollection.ParentId);
			}
		}

		public ObservableCollection<TagViewModel> LoadCollections(List<ApiCollection> apiCollections, TagViewModel parent = null) {
			// The cache is cleared so that a reload replaces the cached view models instead of
			// merging with them.
			_collectionsCache.Clear();
			return LoadCollections(apiCollections, parent, vm => _collectionsCache.Add(vm));
		}

		public static ObservableCollection<TagViewModel> LoadCollections(List<ApiCollection> apiCollections, TagViewModel parent, System.Action<TagViewModel> cacheAction) {
			var tags = new ObservableCollection<TagViewModel>();
			// A null Children list gives an empty collection, which ends the recursion at leaves.
			if (apiCollections == null) {
				return tags;
			}

			foreach (var apiCollection in apiCollections) {
				var tag = CteateTagOrJobOrJobCableViewModel(apiCollection, parent);
				// Children are built first, so cacheAction adds descendants to the cache before
				// their ancestors.
				tag.Childs = LoadCollections(apiCollection.Children, tag, cacheAction);
				tags.Add(tag);

				cacheAction?.Invoke(tag);
			}
			return tags;
		}

		private static TagViewModel CteateTagOrJobOrJobCableViewModel(ApiCollection apiCollection, TagViewModel parent) {
			// if root tag is named Jobs or its inside of Jobs, then we must create JobsTag, JobTag or JobCableTags, not normal Tags
			if (parent == null && apiCollection.ParentId == null && apiCollection.Name?.EqualsOrdinalIgnoreCase("Jobs") == true) {
				return new JobsTagViewModel(apiCollection);
			} else if (parent?.Parent?.Name?.EqualsOrdinalIgnoreCase("Jobs") == true) {
				return new JobCableTagViewModel(parent, apiCollection);
			} else {
				return new TagViewModel(parent, apiCollection);
			}
		}

		private List<string> GetCollectionUsedNamesOnCurrentLevel(CollectionViewModel collectionVm) {
			// A null or non-tag argument falls back to the names at the root level.
			if (collectionVm is TagViewModel tagVm) {
				return tagVm.Children.Select(x => x.Name).ToList();
			} else {
				return _collectionsPanel.MyTags.Children.Select(x => x.Name).ToList();
			}
		}
	}
}
