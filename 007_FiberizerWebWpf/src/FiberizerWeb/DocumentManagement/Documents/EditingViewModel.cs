/*
 * Tracks three flags for an open file (edit mode, unsaved changes, editing disabled) and turns
 * them into visibilities for the save, open-edit and close-edit controls. Each flag's setter
 * returns early when the value is unchanged; otherwise it raises notifications for every
 * visibility that reads the flag. Entering or leaving edit mode also drives the shared full-size
 * manager. Closing edit mode with unsaved changes shows a save-or-discard dialog, and the returned
 * bool says whether edit mode may be left.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using FiberizerWeb.Abstract;
using FiberizerWeb.AbstractUi.Document;
using FiberizerWeb.ViewModels.Dialogs;

namespace FiberizerWeb.DocumentManagement.Documents
{
    public class EditingViewModel : PropertyChangedBase, ISupportFullSize
    {
        private readonly IFileEditor _fileEditor;
        private bool _disableEditing;
        private bool _isDirty;
        private bool _isEditing;

        public IFullSizeManager FullSizeManager { get; }

        public bool DisableEditing
        {
            get => _disableEditing;
            set
            {
                if (value == _disableEditing)
                {
                    return;
                }

                _disableEditing = value;
                NotifyOfPropertyChange(() => DisableEditing);
                NotifyOfPropertyChange(() => SaveVisibility);
                NotifyOfPropertyChange(() => CloseEditModeVisibility);
                NotifyOfPropertyChange(() => OpenEditModeVisibility);
            }
        }

        public bool IsDirty
        {
            get => _isDirty;
            set
            {
                if (value.Equals(_isDirty))
                {
                    return;
                }

                _isDirty = value;
                NotifyOfPropertyChange(() => IsDirty);
                NotifyOfPropertyChange(() => SaveVisibility);
            }
        }

        public bool IsEditing
        {
            get => _isEditing;
            set
            {
                if (value.Equals(_isEditing))
                {
                    return;
                }

                _isEditing = value;
                // While editing, the view is forced full size and the manager is disabled so it
                // can't be toggled. Leaving edit mode re-enables it and sets full size back to
                // false.
                FullSizeManager.IsFullSized = IsEditing;
                FullSizeManager.IsEnabled = !_isEditing;
                NotifyOfPropertyChange(() => IsEditing);
                NotifyOfPropertyChange(() => SaveVisibility);
                NotifyOfPropertyChange(() => CloseEditModeVisibility);
                NotifyOfPropertyChange(() => OpenEditModeVisibility);

                // Subclass hook that runs after all notifications, so overrides see the new value.
                OnIsEditingChange();
            }
        }

        /// <summary>
        /// Passed to the save-or-discard dialog when edit mode is closed with unsaved changes.
        /// </summary>
        public bool EnableSaveAs { get; set; }

        public Visibility SaveVisibility
        {
            get
            {
                // Save shows only when all three hold: editing, dirty and not disabled. For
                // example, editing=true and dirty=false gives Collapsed.
                if (!IsEditing || !IsDirty || DisableEditing)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public Visibility CloseEditModeVisibility
        {
            get
            {
                if (!IsEditing || DisableEditing)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public Visibility OpenEditModeVisibility
        {
            get
            {
                if (IsEditing || DisableEditing)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public EditingViewModel(IFileEditor fileEditor)
        {
            _fileEditor = fileEditor;
            // Resolved from the IoC container rather than injected, so the container must be set
            // up before construction.
            FullSizeManager = IoC.Get<IFullSizeManager>();
        }

        protected virtual void OnIsEditingChange()
        {
        }

        /// <summary>
        /// Raises the notification without changing the value, so bindings read IsEditing again.
        /// </summary>
        public void NotifyIsEditing()
        {
            NotifyOfPropertyChange(() => IsEditing);
        }

        public void OpenEditMode()
        {
            IsEditing = true;
        }

        public async Task<bool> CloseEditMode()
        {
            // With no unsaved changes, edit mode is left with no dialog and the method returns
            // true.
            if (IsDirty)
            {
                var vm = new SaveOrDiscardViewModel(EnableSaveAs);

                await IoC.Get<IWindowManager>().ShowDialogAsync(vm);

                switch (vm.Result)
                {
                    case SaveOrDiscardViewModel.Action.Cancel:
                        // Cancel returns false and leaves edit mode and the dirty flag as they
                        // are.
                        return false;
                    case SaveOrDiscardViewModel.Action.SaveAs:
                        return await SaveAs();
                    case SaveOrDiscardViewModel.Action.DiscardChanges:
                        // Edit mode is left before the editor discards its changes, and the dirty
                        // flag is cleared last.
                        IsEditing = false;
                        _fileEditor.Discard();
                        IsDirty = false;
                        return true;
                    case SaveOrDiscardViewModel.Action.Save:
                        var b = await Save();
                        // A failed save keeps the user in edit mode with the dirty flag still set.
                        if (b)
                        {
                            IsEditing = false;
                        }
                        return b;
                }
                // Reached for any Result value other than the four handled cases.
                throw new Exception();
            }

            IsEditing = false;
            return true;
        }

        public async Task<bool> Save()
        {
            var r = false;
            // r becomes true only after the editor's save completes, so if the wrapped delegate
            // does not finish, the method returns false and IsDirty stays set.
            await IoC.Get<IExceptionHandler>().RunSafelySave(async () =>
            {
                await _fileEditor.Save();
                IsDirty = false;
                r = true;
            }, false);
            return r;
        }

        public async Task<bool> SaveAs()
        {
            var b = await _fileEditor.SaveAs();
            // A false result leaves IsEditing and IsDirty unchanged. Success both leaves edit mode
            // and clears the dirty flag.
            if (b)
            {
                IsEditing = false;
                IsDirty = false;
            }
            return b;
        }
    }
}
