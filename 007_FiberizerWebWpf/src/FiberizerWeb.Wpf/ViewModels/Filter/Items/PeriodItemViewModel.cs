/*
 * Edits one time period as a pair of date-time pickers. After any change to either picker's
 * properties, or when a picker object is replaced, it rechecks that the period is not empty and
 * then raises FilterInputChanged. Each check goes through a DateTimePeriod built by a shared
 * AutoMapper mapper, and errors are attached to ValidationFrameVisibility rather than to From or
 * To. Duplicate checks follow two steps: StartUniquenessValidation clears the duplicate error,
 * then ValidateDifferent marks both items when their periods are equal and non-empty.
 */
using AutoMapper;
using Caliburn.Micro;
using static FiberizerShared.Filter.FilterParameters;
using FiberizerWeb.Utils;
using System;
using System.ComponentModel;
using System.Windows;

namespace FiberizerWeb.ViewModels.Filter.Items
{
    public class PeriodItemViewModel : ValidatableViewModelBase, INotifyFilterInputChanged, IUnique<PeriodItemViewModel>
    {
        private const string TheSameItemAlreadyExists = "The same item already exists";
        private const string TheTimeIntervalCannotBeEmpty = "The time interval cannot be empty";
        /// <summary>
        /// A new item covers the last day: From starts one day before the current local time, and
        /// To starts at the current time.
        /// </summary>
        private DateTimePickerViewModel _from = new DateTimePickerViewModel { DateTime = DateTime.Now.AddDays(-1) };
        private DateTimePickerViewModel _to = new DateTimePickerViewModel { DateTime = DateTime.Now };


        /// <summary>
        /// This mapper is built once for the type and shared by all instances. Only the period
        /// profile is added to it.
        /// </summary>
        private static readonly IMapper PeriodMapper = new MapperConfiguration(cfg =>
        {
            cfg.AddProfile<PeriodItemMappingProfile>();
        }).CreateMapper();

        public PeriodItemViewModel()
        {
            // The field initializers create the pickers without going through the setters, so the
            // change handlers are attached here by hand.
            UpdatePickerPropertyChangedHandler(null, _from);
            UpdatePickerPropertyChangedHandler(null, _to);
        }

        public DateTimePickerViewModel From
        {
            get { return _from; }
            set
            {
                // Moving the handler from the old picker to the new one stops a replaced picker
                // from still triggering validation and filter events for this item.
                UpdatePickerPropertyChangedHandler(_from, value);
                _from = value;
                NotifyOfPropertyChange(() => From);
                OnInputChanged();
            }
        }

        public DateTimePickerViewModel To
        {
            get { return _to; }
            set
            {
                UpdatePickerPropertyChangedHandler(_to, value);
                _to = value;
                NotifyOfPropertyChange(() => To);
                OnInputChanged();
            }
        }

        public Visibility ValidationFrameVisibility => Visibility.Visible;

        private void UpdatePickerPropertyChangedHandler(DateTimePickerViewModel oldModel,
            DateTimePickerViewModel newModel)
        {
            if (oldModel != null)
            {
                oldModel.PropertyChanged -= OnPickerPropertyChanged;
            }

            if (newModel != null)
            {
                newModel.PropertyChanged += OnPickerPropertyChanged;
            }
        }

        private void OnPickerPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            OnInputChanged();
        }

        private void OnInputChanged()
        {
            ValidatePeriod();
            FilterInputChanged.Raise(this);
        }

        private void ValidatePeriod()
        {
            var timeIntervalIsEmpty = ToDateTimePeriod().IsEmpty();
            SetError(TheTimeIntervalCannotBeEmpty, timeIntervalIsEmpty);
        }

        public event EventHandler FilterInputChanged;

        private static bool IsNullOrEmpty(DateTimePeriod period)
        {
            return (period == null || period.IsEmpty());
        }

        private DateTimePeriod ToDateTimePeriod()
        {
            return PeriodMapper.Map<PeriodItemViewModel, DateTimePeriod>(this);
        }

        public bool SamePeriod(DateTimePeriod left, DateTimePeriod right)
        {
            // A null or empty period never counts as a duplicate, so two blank periods get only
            // the empty-interval error and not the duplicate one.
            return (!IsNullOrEmpty(left) && !IsNullOrEmpty(right) && left.Equals(right));
        }

        public void ValidateDifferent(PeriodItemViewModel item)
        {
            if (SamePeriod(ToDateTimePeriod(), item.ToDateTimePeriod()))
            {
                SetError(TheSameItemAlreadyExists, true);
                item.SetError(TheSameItemAlreadyExists, true);
            }
        }

        public void StartUniquenessValidation()
        {
            SetError(TheSameItemAlreadyExists, false);
        }

        private void SetError(string error, bool set)
        {
            this.FlagError(() => ValidationFrameVisibility, error, set);
        }
    }
}
