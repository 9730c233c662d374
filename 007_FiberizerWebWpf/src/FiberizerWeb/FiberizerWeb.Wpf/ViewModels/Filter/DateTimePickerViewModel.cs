/*
 * Holds a single date and time at whole-second precision and exposes it whole and as separate Date
 * and Time parts, for use by date and time picker controls. Every setter rewrites the one backing
 * field and notifies the other views of that value, so the three properties never disagree.
 */
using System;
using Caliburn.Micro;

namespace FiberizerWeb.ViewModels.Filter
{
    public class DateTimePickerViewModel : PropertyChangedBase
    {
        private DateTime _dateTime;

        public DateTime DateTime
        {
            get { return _dateTime; }
            set
            {
                // The incoming value is truncated before comparing, so a value that differs only
                // in milliseconds is treated as unchanged.
                if (TrancateMiliseconds(value) == DateTime)
                    return;
                _dateTime = TrancateMiliseconds(value);
                NotifyOfPropertyChange(() => DateTime);
                NotifyOfPropertyChange(() => Date);
                NotifyOfPropertyChange(() => Time);
            }
        }

        public DateTime? Date
        {
            // Returns midnight of the stored day. The getter never yields null; the setter ignores
            // null.
            get { return _dateTime.Date; }
            set
            {
                if (value == null || value.Equals(Date))
                    return;
                _dateTime = FromDateAndTime(value.Value, _dateTime);
                NotifyOfPropertyChange(() => Date);
                NotifyOfPropertyChange(() => DateTime);
            }
        }

        public DateTime? Time
        {
            // The clock time is placed on 1/1/0001, so the comparison in the setter depends only
            // on hours, minutes and seconds.
            get { return new DateTime(1, 1, 1, _dateTime.Hour, _dateTime.Minute, _dateTime.Second); }
            set
            {
                if (value == null || TrancateMiliseconds(value.Value) == Time)
                    return;
                // Keeps the stored day and takes the clock time from the value. For example,
                // stored day D at 08:00:00 and value 14:30:15.7 gives D at 14:30:15.
                _dateTime = FromDateAndTime(_dateTime, TrancateMiliseconds(value.Value));
                NotifyOfPropertyChange(() => Time);
                NotifyOfPropertyChange(() => DateTime);
            }
        }

        private static DateTime FromDateAndTime(DateTime date, DateTime time)
        {
            // Milliseconds and the DateTimeKind are both dropped, so the result has Unspecified
            // kind.
            return new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second);
        }

        private static DateTime TrancateMiliseconds(DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
        }
    }
}
