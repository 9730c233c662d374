/*
 * Represents one saved filter as a node among the collections, whose files are listed by sending
 * its FilterParameters to the data store. Removing, renaming and saving each call the data store
 * inside the exception handler's RunSafelySave. After the store call, removing and renaming update
 * the MyFilters collection on the collections panel. Collaborators are resolved from the IoC
 * container when the instance is created.
 */
using AutoMapper;
using Caliburn.Micro;
using Fiberizer.Common;
using Fiberizer.Dal.Models;
using FiberizerShared;
using FiberizerShared.Filter;
using FiberizerWeb.Abstract;
using FiberizerWeb.Utils;
using FiberizerWeb.ViewModels.Dialogs;
using FiberizerWeb.ViewModels.Filter.Items;
using FiberizerWeb.ViewModels.MoveDialog;
using Languages;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Threading.Tasks;

namespace FiberizerWeb.ViewModels.Filter
{
    [DebuggerDisplay("Name = {Name}, Id = {Id}")]
    public class FilterViewModel : CollectionViewModel
    {
        /// <summary>
        /// Filled from the IoC container in the constructor; the public setter allows another shell
        /// instance to be assigned.
        /// </summary>
        public ShellViewModel Shell { get; set; }
        /// <summary>
        /// These initializers run before the constructor body, so the IoC container must already be
        /// configured when any FilterViewModel is created.
        /// </summary>
        private readonly CollectionsPanelViewModel _collectionsPanel = IoC.Get<CollectionsPanelViewModel>();
        private readonly IWindowManager _windowManager = IoC.Get<IWindowManager>();
        private readonly IExceptionHandler _exceptionHandler = IoC.Get<IExceptionHandler>();
        private readonly IMessageBoxService _messageBoxService = IoC.Get<IMessageBoxService>();

        public FilterViewModel()
        {
            Parameters = new FilterParameters();
            Shell = IoC.Get<ShellViewModel>();
        }

        public override bool CanShowFiles => true;

        /// <summary>
        /// Sends the current Parameters together with the paging info and query settings, then
        /// converts the store's answer through the base class's FromApiResult.
        /// </summary>
        public override async Task<PagingFilesResult> GetFiles(GetFilesInfo info, FileQuerySettings querySettings)
        {
            return FromApiResult(await DataStore.Current.GetFilterFiles(Parameters, info, querySettings));
        }

        private FilterParameters _parameters;

        public FilterParameters Parameters
        {
            get => _parameters;
            set
            {
                // Reference comparison: assigning the same instance raises no notification, and
                // changing fields inside the current instance does not notify either.
                if (_parameters == value)
                    return;
                _parameters = value;
                NotifyOfPropertyChange(() => Parameters);
            }
        }

        public async Task RemoveFilter()
        {
            // If the user declines the confirmation, nothing is sent to the store.
            if (!await _messageBoxService.AskDelete(string.Format(Strings.IDS_Are_you_sure_you_want_to_delete_X, Name), Strings.IDS_Remove_filter))
                return;

            await _exceptionHandler.RunSafelySave(async () =>
            {
                await DataStore.Current.RemoveFilter(Id);
                // These local steps come after the awaited store call, so they run only if the
                // removal completes without throwing.
                var collection = _collectionsPanel.MyFilters;
                collection.RemoveChild(this);
                // Selecting the parent MyFilters collection moves the selection off the node that
                // was just removed.
                collection.IsSelected = true;
            });
        }

        public async Task RenameFilter()
        {
            var unusedFiltersNames = Shell.GetAlreadyUsedFilterNames();
            // The list holds names already in use. This filter's own name is taken out so that
            // keeping the current name passes the NameAlreadyUsedRule.
            unusedFiltersNames.Remove(Name);

            NameActionDialogViewModel renameFilterDialogViewModel =
                    new RenameDialogViewModel(Strings.IDS_Rename_filter, Name)
                    .AddNameValidationRule(new NameAlreadyUsedRule(unusedFiltersNames))
                    .Initialize();

            await _windowManager.ShowDialogAsync(renameFilterDialogViewModel);

            // Cancelling the dialog leaves the name and the store untouched.
            if (renameFilterDialogViewModel.IsOkPressed)
            {
                await RenameFilter(renameFilterDialogViewModel.Name);
            }
        }

        private async Task RenameFilter(string newName)
        {
            // The store is renamed first. Name and the node's sort position change only after that
            // call completes, and UpdatePosition uses NameComparer to move the node among
            // MyFilters' children.
            await _exceptionHandler.RunSafelySave(async () =>
            {
                await DataStore.Current.RenameFilter(Id, newName);
                Name = newName;
                _collectionsPanel.MyFilters.Childs.UpdatePosition
                    (this, NameComparer);
            });

        }


        public async Task<bool> SaveFilter()
        {
            // Stays false if SaveFilter throws before the assignment, so callers can tell a failed
            // save from a successful one.
            bool isSaved = false;
            await _exceptionHandler.RunSafelySave(async () =>
            {
                await DataStore.Current.SaveFilter(this);
                isSaved = true;
            });
            return isSaved;
        }

        public void EditFilter()
        {
            // Acts on whatever filter the shell has selected, not on this instance directly.
            Shell.EditSelectedFilter();
        }
    }
}
