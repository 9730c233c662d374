/*
 * Controls which tab of the properties panel is shown and selected, based on the scheme's current
 * selection. The constructor sets the initial state, then re-runs UpdateElementPropertiesTabState
 * whenever the scheme's SelectedElement changes. Each property setter raises its change
 * notification only when the new value differs from the stored one.
 */
using SchemeEditor.Infrastucture;
using JetBrains.Annotations;
using System;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using Caliburn.Micro;

namespace SchemeEditor.ViewModels
{
    public class PropertiesTabsViewModel : PropertyChangedBase
    {
        private object _selectedElement;
        public object SelectedElement
        {
            get { return _selectedElement; }
            set
            {
                if (_selectedElement == value)
                {
                    return;
                }
                _selectedElement = value;
                NotifyOfPropertyChange(() => SelectedElement);
            }
        }

        private int _selectedTabIndex;
        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                if (_selectedTabIndex == value)
                {
                    return;
                }
                _selectedTabIndex = value;
                NotifyOfPropertyChange(() => SelectedTabIndex);
            }
        }

        private Visibility _elementPropertiesTabVisibility;
        public Visibility ElementPropertiesTabVisibility
        {
            get { return _elementPropertiesTabVisibility; }
            set
            {
                if (_elementPropertiesTabVisibility == value)
                {
                    return;
                }
                _elementPropertiesTabVisibility = value;
                NotifyOfPropertyChange(() => ElementPropertiesTabVisibility);
            }
        }

        public SchemeViewModel Scheme { get; }

        private readonly PropertyChangedSubscriber<SchemeViewModel> _schemeSubscriber = new PropertyChangedSubscriber<SchemeViewModel>();

        /// <summary>
        /// Throws ArgumentNullException when scheme is null, so Scheme is never null after
        /// construction.
        /// </summary>
        public PropertiesTabsViewModel([NotNull] SchemeViewModel scheme)
        {
            if (scheme == null)
            {
                throw new ArgumentNullException();
            }

            Scheme = scheme;

            // Runs once before subscribing, so a selection that already exists is shown even if it
            // never changes later.
            UpdateElementPropertiesTabState();

            // The callback is registered on the subscriber before Subscribe attaches it to Scheme.
            _schemeSubscriber
                .AddSubscription(s => s.SelectedElement,
                                 _ => UpdateElementPropertiesTabState());
            _schemeSubscriber.Subscribe(Scheme);
        }

        private bool IsElementPropertiesTabShown()
        {
            // Only an EquipmentViewModel selection counts; any other element, or no selection,
            // gives false.
            return Scheme?.SelectedElement is EquipmentViewModel;
        }

        private void UpdateElementPropertiesTabState()
        {
            // Visibility is assigned before the index, so the tab is already visible when index 1
            // is selected.
            ElementPropertiesTabVisibility = IsElementPropertiesTabShown() ? Visibility.Visible : Visibility.Collapsed;
            // For example, selecting equipment gives Visible and 1, and clearing the selection
            // gives Collapsed and 0.
            SelectedTabIndex = IsElementPropertiesTabShown() ? 1 : 0;
        }
    }
}
