/*
 * Holds the user's optional wavelength, location and date choices for filtering one cable's
 * actions, and turns them into a FilterParameters object. Each selection setter raises its own
 * change notification and then one for UpdateFlag, so a view can watch that single property to
 * learn that any selection changed. GetFilterParameters adds the given cable id unconditionally
 * and adds each other criterion only when it is set. IsFiltered and the reset methods work from
 * the same three selections.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
namespace FiberizerWeb.ViewModels.Filter
{
    public class ActionFilterParametersViewModel : PropertyChangedBase
    {
        private int? _selectedWavelength;
        /// <summary>
        /// Its value is not assigned in this class; only its change notification is used, as a
        /// shared "some selection changed" signal.
        /// </summary>
        public object UpdateFlag { get; private set; }
        public List<int> Wavelengths { get; private set; }

        public int? SelectedWavelength
        {
            get { return _selectedWavelength; }
            set
            {
                // Nullable comparison, so null to null or an unchanged number returns early and
                // raises no notifications.
                if (value == _selectedWavelength)
                    return;
                _selectedWavelength = value;
                NotifyOfPropertyChange(() => SelectedWavelength);

                // Raised after the property's own notification, so anything reacting to UpdateFlag
                // already sees the new value.
                NotifyUpdate();
            }
        }

        public void ResetWavelength()
        {
            SelectedWavelength = null;
        }

        private List<FiberizerWebDataOperationsService.Location> _locations;

        public List<FiberizerWebDataOperationsService.Location> Locations
        {
            get { return _locations; }
            set
            {
                // List<T> does not override Equals, so this is reference equality: a new list with
                // the same contents still counts as a change. Unlike the selections, replacing the
                // list does not raise UpdateFlag.
                if (Equals(value, _locations))
                    return;
                _locations = value;
                NotifyOfPropertyChange(() => Locations);
            }
        }

        private FiberizerWebDataOperationsService.Location _selectedLocation;

        public FiberizerWebDataOperationsService.Location SelectedLocation
        {
            get { return _selectedLocation; }
            set
            {
                if (value == _selectedLocation)
                    return;
                _selectedLocation = value;
                NotifyOfPropertyChange(() => SelectedLocation);
                NotifyUpdate();
            }
        }

        public void ResetLocation()
        {
            SelectedLocation = null;
        }

        private DateTime? _selectedDate;

        public DateTime? SelectedDate
        {
            get { return _selectedDate; }
            set
            {
                // Nullable<T>.Equals handles a null value, so this works when clearing the date
                // and skips null to null.
                if (value.Equals(_selectedDate))
                    return;
                _selectedDate = value;
                NotifyOfPropertyChange(() => SelectedDate);
                NotifyUpdate();
            }
        }

        public void ResetSelectedDate()
        {
            SelectedDate = null;
        }

        public ActionFilterParametersViewModel()
        {
            // Fixed set of nominal wavelengths offered for selection; it is built once here and
            // not changed afterwards.
            Wavelengths = new List<int>
            {
                850,
                1270,
                1300,
                1310,
                1490,
                1550,
                1577,
                1625,
                1650
            };
        }

        public FiberizerShared.Filter.FilterParameters GetFilterParameters(Guid cableId)
        {
            var filterParameters = new FiberizerShared.Filter.FilterParameters();
            // Add required data: cabel.
            filterParameters.CableIds.Add(cableId);
            // Add additional data.
            if (SelectedWavelength.HasValue)
                filterParameters.NominalWaveLengths.Add(SelectedWavelength.Value);

            if (SelectedLocation != null)
                filterParameters.LocationIds.Add(SelectedLocation.Id);

            // A date becomes a one-day window: From = D and To = D plus one day. If D carries a
            // time of day, the window starts at that time rather than at midnight.
            if (SelectedDate.HasValue)
                filterParameters.LastModificationPeriods.Add(
                    new FiberizerShared.Filter.FilterParameters.DateTimePeriod
                    {
                        From = SelectedDate.Value,
                        To = SelectedDate.Value.AddDays(1)
                    }
                    );

            return filterParameters;
        }

        /// <summary>
        /// Only the optional selections count; the cable id added by GetFilterParameters does not
        /// make this true.
        /// </summary>
        public bool IsFiltered()
        {
            if (SelectedWavelength.HasValue)
                return true;

            if (SelectedLocation != null)
                return true;

            if (SelectedDate.HasValue)
                return true;

            return false;
        }

        public void ResetFilter()
        {
            // Each assignment goes through its setter, so clearing all three can raise UpdateFlag
            // up to three times.
            SelectedWavelength = null;
            SelectedLocation = null;
            SelectedDate = null;
        }

        private void NotifyUpdate()
        {
            NotifyOfPropertyChange(() => UpdateFlag);
        }
    }
}
