/*
 * Backs a dialog for picking a module type. Initialize stores the full list and builds the
 * filtered list; it must run before Filter is set, because filtering reads that list. Setting
 * Filter rebuilds FilteredModuleTypes by a case-insensitive substring match on the proto module's
 * name. It also drops a selection that the new list no longer holds.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Fiberizer.Common;
using FiberizerWeb.FiberizerWebDataOperationsService;

namespace FiberizerWeb.ViewModels.Dialogs
{
    // Chooses a proto module (a cable instance is made of it), filtered by name.
    public class SelectProtoModuleDialogViewModel : ScreenDialogViewModel
    {
        private List<ModuleType> _moduleTypes;
        private ModuleType _selectedModuleType;
        private ObservableCollection<ModuleType> _filteredModuleTypes;
        private string _filter;

        public SelectProtoModuleDialogViewModel Initialize(List<ModuleType> moduleTypes)
        {
            _moduleTypes = moduleTypes;
            ApplyFilter();

            return this;
        }

        public ModuleType SelectedModuleType
        {
            get => _selectedModuleType;
            set
            {
                if (_selectedModuleType == value)
                    return;
                _selectedModuleType = value;
                NotifyOfPropertyChange(() => SelectedModuleType);
                // OK is enabled only while something is selected, so ApplyFilter clearing the
                // selection also disables OK.
                CanOk = _selectedModuleType != null;
            }
        }

        public ObservableCollection<ModuleType> FilteredModuleTypes
        {
            get => _filteredModuleTypes;
            set
            {
                if (_filteredModuleTypes == value)
                    return;
                _filteredModuleTypes = value;
                NotifyOfPropertyChange(() => FilteredModuleTypes);
            }
        }

        public string Filter
        {
            get => _filter;
            set
            {
                if (_filter == value)
                    return;
                _filter = value;
                NotifyOfPropertyChange(() => Filter);
                ApplyFilter();
            }
        }

        /// <summary>
        /// A double-click confirms the dialog only when OK is enabled.
        /// </summary>
        public void SelectOnDoubleClick()
        {
            if (!CanOk)
                return;

            ForceOk();
        }

        private void ApplyFilter()
        {
            var filter = Filter?.ToLowerInvariant();
            // An empty or null filter shows every module type. A proto module without a name is
            // shown only then.
            FilteredModuleTypes = new ObservableCollection<ModuleType>(string.IsNullOrEmpty(filter)
                ? _moduleTypes
                : _moduleTypes.Where(x => (x.ProtoModule.Name ?? string.Empty).ToLowerInvariant().Contains(filter)));
            if (_selectedModuleType != null && !FilteredModuleTypes.Contains(_selectedModuleType))
                SelectedModuleType = null;
        }
    }
}
