/*
 * Drives a panel for creating or editing a saved search filter. ShowNew and ShowEditSelected load
 * parameters into the child ParametersPanel and make the panel visible. Search applies the current
 * parameters to the files panel without saving them. Save stores the parameters through the shell
 * and, if that succeeds, hides the panel and refreshes the file list. CanSearch and CanSave are
 * re-announced whenever the parameters panel raises FilterInputChanged, so controls bound to them
 * update as the input changes.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using Languages;

namespace FiberizerWeb.ViewModels.Filter
{
    public class FilterPanelViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Visible in the designer so the layout can be seen there; collapsed at run time until
        /// Show is called.
        /// </summary>
        private Visibility _visibility = Execute.InDesignMode
                                             ? Visibility.Visible
                                             : Visibility.Collapsed;

        /// <summary>
        /// Resolved from the container on every access rather than cached.
        /// </summary>
        private static ShellViewModel ShellViewModel { get { return IoC.Get<ShellViewModel>(); } }

        public FilterParametersPanelViewModel ParametersPanel { get; private set; }

        /// <summary>
        /// The filter being edited, or null for a new one. Save updates this object instead of
        /// creating another.
        /// </summary>
        private FilterViewModel _originalFilter;

        public string Title
        {
            get { return _title; }
            set
            {
                if (value == _title)
                    return;
                _title = value;
                NotifyOfPropertyChange(() => Title);
            }
        }

        #region Search

        public Visibility Visibility
        {
            get { return _visibility; }
            // There is no equality check, so a notification is raised even when the value is
            // unchanged.
            private set
            {
                _visibility = value;
                NotifyOfPropertyChange(() => Visibility);
            }
        }

        #endregion

        private string _title;

        public FilterPanelViewModel()
        {
            ParametersPanel = new FilterParametersPanelViewModel();
            // This subscription is the only path by which CanSearch and CanSave are re-evaluated.
            ParametersPanel.FilterInputChanged += OnFilterInputChanged;
        }

        #region CanSearch
        public bool CanSearch
        {
            get { return IsFilterCorrect(); }
        }

        #endregion

        public void Search()
        {
            // Wraps the current parameters in a fresh FilterViewModel. Nothing is saved, and
            // _originalFilter is left untouched.
            ShellViewModel.FilesPanel.SelectedCollection = new FilterViewModel { Parameters = ParametersPanel.FilterParameters };
        }

        #region CanSave
        public bool CanSave
        {
            get { return IsFilterCorrect(); }
        }

        public async Task Save()
        {
            var filterViewModel = _originalFilter ?? new FilterViewModel();
            filterViewModel.Parameters = ParametersPanel.FilterParameters;

            var result = await ShellViewModel.SaveFilter(filterViewModel);
            // When the shell reports failure, the panel stays open with its input intact and the
            // list is not refreshed.
            if (result == false)
                return;
            Hide();

            await ShellViewModel.FilesPanel.RefreshItemsAsync();
        }

        #endregion

        public void Cancel()
        {
            Hide();
        }

        private void Show()
        {
            Visibility = Visibility.Visible;
        }

        #region New

        public void ShowNew()
        {
            LoadFilterViewModel(null);
            Show();
        }

        #endregion

        #region EditSelected

        public void ShowEditSelected()
        {
            // If the selected collection is not a filter, the call does nothing and the panel
            // keeps its current contents and visibility.
            var selectedFilter = ShellViewModel.CollectionsPanel.SelectedCollection as FilterViewModel;
            if (selectedFilter == null)
                return;
            LoadFilterViewModel(selectedFilter);
            Show();
        }

        #endregion

        public void Hide()
        {
            Visibility = Visibility.Collapsed;
        }

        private void LoadFilterViewModel(FilterViewModel filterViewModel)
        {
            _originalFilter = filterViewModel;

            if (filterViewModel != null)
            {
                ParametersPanel.FilterParameters = filterViewModel.Parameters;
                Title = Strings.IDS_Filter + ": " + filterViewModel.Name;
            }
            else
            {
                ParametersPanel.FilterParameters = new FiberizerShared.Filter.FilterParameters();
                Title = Strings.IDS_New_filter_search;
            }
        }

        private bool IsFilterCorrect()
        {
            // A filter is valid only when it has no validation errors and its parameters are not
            // empty.
            return !ParametersPanel.HasErrors && !ParametersPanel.FilterParameters.IsEmpty();
        }

        private void OnFilterInputChanged(object sender, EventArgs args)
        {
            NotifyOfPropertyChange(() => CanSearch);
            NotifyOfPropertyChange(() => CanSave);
        }
    }
}
