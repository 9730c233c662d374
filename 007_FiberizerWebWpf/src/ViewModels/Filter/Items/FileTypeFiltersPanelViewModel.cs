/*
 * Panel view model that shows which file types a FileTypeFilter has switched on and lets the user
 * change or clear them. Change opens SelectFileTypeDialogViewModel with the current filter and, on
 * OK, takes its Result. Both paths go through Update, which swaps the filter, refreshes the
 * derived display properties and raises FilterInputChanged for listeners.
 */
using Caliburn.Micro;
using FiberizerApi.DAL.Models.FileType;
using FiberizerWeb.Utils;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace FiberizerWeb.ViewModels.Filter.Items
{
    public class FileTypeFiltersPanelViewModel : PropertyChangedBase, INotifyFilterInputChanged
    {
        private readonly IWindowManager _windowManager;

        public FileTypeFiltersPanelViewModel()
        {
            _windowManager = IoC.Get<IWindowManager>();
        }

        private string _description;
        public string Description
        {
            get => _description;
            set
            {
                if (value == _description)
                    return;

                _description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }

        public event EventHandler FilterInputChanged;
        /// <summary>
        /// Always false, because any combination of file types is accepted.
        /// </summary>
        public bool HasErrors => false;

        /// <summary>
        /// Recomputed from FileTypeFilter on each read, so FileTypeFilter must be assigned before a
        /// binding reads this or IsNotSet.
        /// </summary>
        public string PanelAsString => string.Join(", ", FileTypeFilter.SetFileTypes.Select(x => x.ToTypeString()));

        public bool IsNotSet => !FileTypeFilter.SetFileTypes.Any();

        /// <summary>
        /// Setting this directly raises no notifications or events; Update does both.
        /// </summary>
        public FileTypeFilter FileTypeFilter { get; set; }

        public async Task Change()
        {
            var vm = new SelectFileTypeDialogViewModel(FileTypeFilter);
            await _windowManager.ShowDialogAsync(vm);

            // On cancel the filter is left as it was and no event is raised.
            if (!vm.IsOkPressed)
                return;

            Update(vm.Result);
        }

        public void Clear()
        {
            Update(new FileTypeFilter());
        }

        /// <summary>
        /// The filter is assigned first so the two notified properties recompute from the new
        /// value, and listeners are told last.
        /// </summary>
        internal void Update(FileTypeFilter newFilter)
        {
            FileTypeFilter = newFilter;

            NotifyOfPropertyChange(() => PanelAsString);
            NotifyOfPropertyChange(() => IsNotSet);

            FilterInputChanged.Raise(this);
        }
    }
}
