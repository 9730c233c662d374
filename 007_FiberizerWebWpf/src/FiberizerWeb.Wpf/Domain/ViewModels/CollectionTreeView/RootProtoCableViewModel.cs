/*
 * Root node for cable prototypes that adds an in-place filter editor on top of
 * RootFilteredCollectionViewModel and stores the chosen filter in the user cloud settings.
 * EditFilter snapshots the current text and enters editing. ApplyFilterChanges leaves editing and
 * saves the filter, while SkipFilterChanges restores the snapshot and then saves it through the
 * same path. CanEditFilter, IsEditingFilter and IsReadingFilter are the bindable flags for the
 * edit button, the editor and the read-only filter text.
 */
namespace FiberizerWeb.ViewModels
{
    using System;
    using System.Threading.Tasks;
    using System.Windows;

    using Caliburn.Micro;

    using FiberizerApi.Shared;

    using FiberizerShared;

    using FiberizerWeb.Infrastructure;
    using FiberizerWeb.ViewModels.Filter;

    using Fiberizer.Dal.Models;

    public class RootProtoCableViewModel : RootFilteredCollectionViewModel<ProtoCableViewModel>
    {
        private readonly UserCloudSettings _userCloudSettings = IoC.Get<UserCloudSettings>();

        private readonly ProtoCablesPanelViewModel _protoCablesPanel = IoC.Get<ProtoCablesPanelViewModel>();

        public override bool CanShowFiles => true;
        public override bool CanGetFilePosition => true;

        public override async Task<PagingFilesResult> GetFiles(GetFilesInfo info, FileQuerySettings querySettings)
        {
            return FromApiResult(await DataStore.Current.GetProtoCableFiles(info, querySettings));
        }

        public override async Task<int> GetFilePosition(Guid fileId)
        {
            return await DataStore.Current.GetFilePositionInCableInstances(fileId, IoC.Get<FilesPanelViewModel>().CreateFileQuerySettings());
        }

        #region Filter

        /// <summary>
        /// Filter text captured when editing starts; SkipFilterChanges rolls back to it.
        /// </summary>
        private string _oldFilter;

        private bool _canEditFilter;
        public bool CanEditFilter
        {
            get
            {
                return _canEditFilter;
            }

            set
            {
                if (_canEditFilter == value)
                {
                    return;
                }

                _canEditFilter = value;
                NotifyOfPropertyChange(() => CanEditFilter);
            }
        }

        public override void ApplyFilter()
        {
            base.ApplyFilter();

            // The Filter setter calls ApplyFilter, so notifying here keeps IsReadingFilter current
            // whenever the filter text changes.
            NotifyOfPropertyChange(() => IsReadingFilter);
        }

        public bool IsReadingFilter => !IsEditingFilter && !string.IsNullOrEmpty(Filter);

        private bool _isEditingFilter;
        public bool IsEditingFilter
        {
            get
            {
                return _isEditingFilter;
            }

            set
            {
                if (_isEditingFilter == value)
                {
                    return;
                }

                _isEditingFilter = value;
                NotifyOfPropertyChange(() => IsEditingFilter);
                NotifyOfPropertyChange(() => IsReadingFilter);
            }
        }

        public void ShowEditFilter()
        {
            // While the editor is open these calls leave CanEditFilter unchanged.
            if (!IsEditingFilter)
            {
                CanEditFilter = true;
            }
        }

        public void HideEditFilter()
        {
            if (!IsEditingFilter)
            {
                CanEditFilter = false;
            }
        }

        public void SkipFilterChanges()
        {
            // Restoring the old value re-runs filtering; ApplyFilterChanges then writes that old
            // value back to the settings.
            Filter = _oldFilter;
            ApplyFilterChanges();
        }

        public void ApplyFilterChanges()
        {
            // IsEditingFilter has to be cleared first, because HideEditFilter does nothing while
            // editing is true.
            IsEditingFilter = false;
            HideEditFilter();
            _userCloudSettings.MyProtoCablesFilter = Filter;
        }

        public void EditFilter()
        {
            // The snapshot must be taken before the user changes Filter, or SkipFilterChanges
            // would restore the edited text.
            _oldFilter = Filter;
            CanEditFilter = false;
            IsEditingFilter = true;
        }

        public void ResetFilter()
        {
            // Clears the filter and stores null in the settings, closing the editor without using
            // the snapshot.
            Filter = null;
            CanEditFilter = false;
            IsEditingFilter = false;
            _userCloudSettings.MyProtoCablesFilter = Filter;
        }

        #endregion

        public void ShowProtoCablesPanel()
        {
            _protoCablesPanel.Visibility = Visibility.Visible;
        }
    }
}
