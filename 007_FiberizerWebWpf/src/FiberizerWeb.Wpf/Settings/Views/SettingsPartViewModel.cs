/*
 * Holds the base view models for the settings screen. SelectableSettingViewModel gives list
 * entries a display name and a change-notifying selection flag. LanguageViewModel and
 * DistanceUnitViewModel add a locale string or a distance unit to it. SettingsPartViewModel is the
 * base for each settings page, carrying its title and whether it is currently selected.
 */
using Caliburn.Micro;
using System.Windows.Media;

namespace FiberizerWeb.Shared.ViewModels.Settings
{
    public abstract class SelectableSettingViewModel : PropertyChangedBase
    {
        private bool _isSelected;
        public string DisplayName { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Setting the same value is ignored, so no notification fires.
                if (value == _isSelected)
                {
                    return;
                }

                _isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }
    }

    public class LanguageViewModel : SelectableSettingViewModel
    {
        public string Locale { get; set; }
    }

    public class DistanceUnitViewModel : SelectableSettingViewModel
    {
        public Brasazo.SorExaminer.DomainModel.Sor.UnitOfDistance Unit { get; set; }
    }

    public class SettingsPartViewModel : PropertyChangedBase
    {
        private string _name;
        private bool _isSelected;

        public string Name
        {
            get => _name;
            set
            {
                if (value == _name)
                {
                    return;
                }

                _name = value;
                NotifyOfPropertyChange(() => Name);
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value == _isSelected)
                {
                    return;
                }

                _isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
                // NameColor is derived from the selection, so it is re-announced whenever
                // IsSelected really changes.
                NotifyOfPropertyChange(() => NameColor);
            }
        }

        public SolidColorBrush NameColor
        {
            get
            {
                // Unselected pages get gray names and the selected page black. A new brush is
                // created on every read.
                if (!_isSelected)
                {
                    return new SolidColorBrush(Colors.Gray);
                }

                return new SolidColorBrush(Colors.Black);
            }
        }

        public SettingsPartViewModel(string name)
        {
            // The title goes through the property setter, for example Strings.IDS_Language passed
            // by the language page.
            Name = name;
        }
    }
}
