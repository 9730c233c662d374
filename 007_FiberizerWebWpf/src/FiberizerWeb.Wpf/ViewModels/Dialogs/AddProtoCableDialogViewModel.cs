/*
 * Holds the choices of a dialog for adding a prototype cable: two independent flags, optical cable
 * and optical module, each announcing its own changes. There is no validation, so OK stays enabled
 * from construction, and optical cable starts selected.
 */
using Fiberizer.Common;

namespace FiberizerWeb.ViewModels.Dialogs
{
    public class AddProtoCableDialogViewModel : ScreenDialogViewModel
    {
        private bool _isOpticalCable;
        public bool IsOpticalCable
        {
            get { return _isOpticalCable; }
            set
            {
                if (_isOpticalCable == value)
                {
                    return;
                }

                _isOpticalCable = value;
                NotifyOfPropertyChange(() => IsOpticalCable);
            }
        }

        private bool _isOpticalModule;
        public bool IsOpticalModule
        {
            get { return _isOpticalModule; }
            set
            {
                if (_isOpticalModule == value)
                {
                    return;
                }

                _isOpticalModule = value;
                NotifyOfPropertyChange(() => IsOpticalModule);
            }
        }


        public AddProtoCableDialogViewModel()
        {
            CanOk = true;
            // Set through the property so the change notification fires; IsOpticalModule keeps its
            // default of false.
            IsOpticalCable = true;
        }
    }
}
