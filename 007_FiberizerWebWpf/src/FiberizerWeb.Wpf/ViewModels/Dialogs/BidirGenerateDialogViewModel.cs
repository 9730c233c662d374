/*
 * Extends the name dialog for generating a bidirectional trace with the names of the two
 * directional traces, which the user can swap. IsInverted changes only which stored name each
 * property returns; the names given to the constructor are never altered.
 */
namespace FiberizerWeb.ViewModels.Dialogs
{
    public class BidirGenerateDialogViewModel: NameActionDialogViewModel
    {
        private readonly string _abTraceName;
        private readonly string _baTraceName;

        public BidirGenerateDialogViewModel(
            string abTraceName
            , string baTraceName)
        {
            _abTraceName = abTraceName;
            _baTraceName = baTraceName;
        }

        private bool _isInverted;

        public bool IsInverted
        {
            get { return _isInverted; }
            // No equality check, so both names are announced on every assignment.
            set
            {
                _isInverted = value;
                NotifyOfPropertyChange(() => IsInverted);
                NotifyOfPropertyChange(() => ABTraceName);
                NotifyOfPropertyChange(() => BATraceName);
            }
        }

        /// <summary>
        /// Example: with "X" for A-B and "Y" for B-A, setting IsInverted makes this return "Y" and
        /// BATraceName return "X".
        /// </summary>
        public string ABTraceName
        {
            get
            {
                if (!_isInverted)
                {
                    return _abTraceName;
                }

                return _baTraceName;
            }
        }

        public string BATraceName
        {
            get
            {
                if (!_isInverted)
                {
                    return _baTraceName;
                }

                return _abTraceName;
            }
        }
    }
}
