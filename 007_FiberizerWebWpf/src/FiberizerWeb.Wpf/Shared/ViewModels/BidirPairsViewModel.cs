/*
 * A bindable pair of file-name view models, first and second, for a bidirectional pairing of SOR
 * files.
 */
using Caliburn.Micro;

namespace FiberizerWeb.ViewModels
{
    public class BidirPairsViewModel : PropertyChangedBase
    {
        private FileNameViewModel _firstSorName;
        private FileNameViewModel _secondSorName;

        public FileNameViewModel FirstSorName
        {
            get { return _firstSorName; }
            set
            {
                // Equals lets setting the same or an equal value skip the change notification, so
                // bound views are not refreshed for nothing.
                if (Equals(value, _firstSorName)) return;
                _firstSorName = value;
                NotifyOfPropertyChange(() => FirstSorName);
            }
        }

        public FileNameViewModel SecondSorName
        {
            get { return _secondSorName; }
            set
            {
                if (Equals(value, _secondSorName)) return;
                _secondSorName = value;
                NotifyOfPropertyChange(() => SecondSorName);
            }
        }
    }
}
