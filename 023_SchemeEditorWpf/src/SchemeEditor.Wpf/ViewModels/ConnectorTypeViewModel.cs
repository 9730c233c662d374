/*
 * View model for a named connector type with an IsEnabled flag that raises change notification
 * only when the value actually changes.
 */
using Caliburn.Micro;

namespace SchemeEditor.ViewModels
{

    public class ConnectorTypeViewModel : PropertyChangedBase
    {
        public string Name { get; set; }

        private bool _isEnabled;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled == value)
                {
                    return;
                }

                _isEnabled = value;
                NotifyOfPropertyChange(() => IsEnabled);
            }
        }
    }
}
