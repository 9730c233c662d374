/*
 * A settings page that offers a fixed list of five distance units and writes the chosen one
 * straight into the shared LorvarelSettings instance it was given. The constructor builds the list
 * and preselects the entry that matches the unit already stored in the settings. It assigns the
 * backing field directly, so building the page neither writes back nor notifies. After that, every
 * change to SelectedDistanceUnit updates the settings right away. There is no separate save or
 * discard step in this class.
 */
using System.Collections.Generic;
using System.Linq;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.Shared.ViewModels.Settings;
using JetBrains.Annotations;
using Languages;
using Brasazo.SorExaminer.DomainModel.Sor;

namespace FiberizerWeb.Shared.ViewModels.Settings
{
    public class DistanceUnitSettingsViewModel : SettingsPartViewModel
    {
        #region private readonly LorvarelSettings _lorvarelSettings;

        /// <summary>
        /// This is shared with other code, so changes made through this page are visible to every
        /// holder of the same settings object.
        /// </summary>
        private readonly LorvarelSettings _lorvarelSettings;

        #endregion (private readonly LorvarelSettings _lorvarelSettings;)

        #region private DistanceUnitViewModel _selectedDistanceUnit;

        private DistanceUnitViewModel _selectedDistanceUnit;

        #endregion (private DistanceUnitViewModel _selectedDistanceUnit;)

        #region DistanceUnits

        [NotNull]
        public List<DistanceUnitViewModel> DistanceUnits { get; }


        #endregion DistanceUnits

        #region public DistanceUnitViewModel SelectedDistanceUnit

        public DistanceUnitViewModel SelectedDistanceUnit
        {
            get { return _selectedDistanceUnit; }
            set
            {
                if (value == _selectedDistanceUnit)
                {
                    return;
                }
                // The field must be assigned before ChangeDistanceUnit runs, because that method
                // reads the new value back through the property getter.
                _selectedDistanceUnit = value;
                ChangeDistanceUnit();
                NotifyOfPropertyChange(() => SelectedDistanceUnit);
            }
        }

        #endregion (public DistanceUnitViewModel SelectedDistanceUnit)

        #region constructors

        public DistanceUnitSettingsViewModel([NotNull] LorvarelSettings lorvarelSettings)
            : base(Strings.IDS_Distance_units)
        {
            _lorvarelSettings = lorvarelSettings;
            DistanceUnits = new List<DistanceUnitViewModel>
            {
                new DistanceUnitViewModel
                {
                    DisplayName = Strings.IDS_Units_Kilometers, Unit = UnitOfDistance.Kilometers
                },
                new DistanceUnitViewModel {DisplayName = Strings.IDS_Units_Meters, Unit = UnitOfDistance.Meters},
                new DistanceUnitViewModel
                {
                    DisplayName = Strings.IDS_Units_Kilofeet, Unit = UnitOfDistance.KiloFeet
                },
                new DistanceUnitViewModel {DisplayName = Strings.IDS_Units_Feet, Unit = UnitOfDistance.Feet},
                new DistanceUnitViewModel {DisplayName = Strings.IDS_Units_Miles, Unit = UnitOfDistance.Miles}
            };

            // First throws InvalidOperationException if the stored unit is not one of the five
            // listed, so the list must cover every value that the settings can hold.
            _selectedDistanceUnit = DistanceUnits.First(item => item.Unit == _lorvarelSettings.DistanceUnit);
        }

        #endregion (constructors)

        #region private void ChangeDistanceUnit()

        private void ChangeDistanceUnit()
        {
            // A null selection leaves the stored unit as it was instead of clearing it.
            if (SelectedDistanceUnit != null)
            {
                _lorvarelSettings.DistanceUnit = SelectedDistanceUnit.Unit;
            }
        }

        #endregion (private void ChangeDistanceUnit())
    }
}
