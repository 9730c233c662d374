/*
 * Holds display state for one RTU port row: layout flags for its place in a list, an optional SOR
 * file id, and a save-enabled flag. Setters raise change notifications only when the value
 * actually changes. Navigation gets the files and collections panels from the IoC container, loads
 * the file within the selected collection, then selects its item.
 */
using Caliburn.Micro;
using FiberizerApi.Shared.Models;
using FiberizerWeb.ViewModels.Files;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace FiberizerWeb.ViewModels
{
    public sealed class PortStatusViewModel : PropertyChangedBase
    {
        private bool _isEvenPosition;
        public bool IsEvenPosition
        {
            get { return _isEvenPosition; }
            set
            {
                if (_isEvenPosition == value)
                    return;
                _isEvenPosition = value;
                NotifyOfPropertyChange(() => IsEvenPosition);
            }
        }

        private bool _isLast;
        public bool IsLast
        {
            get { return _isLast; }
            set
            {
                if (_isLast == value)
                    return;
                _isLast = value;
                NotifyOfPropertyChange(() => IsLast);
            }
        }


        /// <summary>
        /// Starts as Guid.Empty rather than null, so navigation stays disabled until a real id is
        /// assigned.
        /// </summary>
        private Guid? _sorFileId = Guid.Empty;
        public Guid? SorFileId
        {
            get { return _sorFileId; }
            set
            {
                if (_sorFileId == value)
                    return;
                _sorFileId = value;
                NotifyOfPropertyChange(() => SorFileId);
                // The navigation guard is computed from this value, so it is re-announced here or
                // bound controls would keep a stale enabled state.
                NotifyOfPropertyChange(() => CanNavigateToSorFileAsync);
            }
        }

        private bool _canSaveSorFile = true;

        public bool CanSaveSorFile
        {
            get { return _canSaveSorFile; }
            set
            {
                if (_canSaveSorFile == value)
                    return;
                _canSaveSorFile = value;
                NotifyOfPropertyChange(() => CanSaveSorFile);
            }
        }

        /// <summary>
        /// Caliburn.Micro treats this as the guard for NavigateToSorFileAsync; null and Guid.Empty
        /// both mean no file.
        /// </summary>
        public bool CanNavigateToSorFileAsync => SorFileId.HasValue && Guid.Empty != SorFileId;

        public async Task NavigateToSorFileAsync()
        {
            // Relies on the guard having passed; with a null id, Value throws
            // InvalidOperationException.
            var fileId = SorFileId.Value;

            var filesPanel = IoC.Get<FilesPanelViewModel>();
            var collectionsPanel = IoC.Get<CollectionsPanelViewModel>();
            await filesPanel.SelectFileAsync(collectionsPanel.SelectedCollection, fileId);
            // SingleOrDefault yields null if no loaded item has this id, which clears the
            // selection, and throws if several do.
            filesPanel.SelectedFile = filesPanel.Items.SingleOrDefault(fileVm => fileVm.Id == fileId);
        }

        public ApiRtuPortStatus PortStatus { get; set; }
    }
}
