/*
 * Represents OTDR equipment in a scheme, with a validity flag and a persisted direction setting
 * that both notify on change. Each new instance gets one open outgoing and one open incoming
 * connection from its constructor.
 */
using Caliburn.Micro;
using SchemeEditor.Infrastucture;

namespace SchemeEditor.ViewModels
{
    public class OtdrViewModel : EquipmentViewModel
    {
        private bool _isValid = true;

        public OtdrViewModel(SchemeViewModel scheme)
            : base(scheme)
        {
            // The connections are created during construction, so CreateDefault and any direct
            // construction yield an instance that already has both.
            ConnectionViewModel.CreateOpenOutgoingConnection(this);
            ConnectionViewModel.CreateOpenIncomingConnection(this);
        }

        public static OtdrViewModel CreateDefault(SchemeViewModel scheme) => new OtdrViewModel(scheme);

        public bool IsValid
        {
            get => _isValid;
            set
            {
                if (_isValid == value)
                {
                    return;
                }

                _isValid = value;
                NotifyOfPropertyChange(() => IsValid);
            }
        }

        private bool _isInvertedDirection;

        [Persistent]
        public bool IsInvertedDirection
        {
            get => _isInvertedDirection;
            set
            {
                if (_isInvertedDirection == value)
                {
                    return;
                }

                _isInvertedDirection = value;
                NotifyOfPropertyChange(() => IsInvertedDirection);
            }
        }
    }
}
