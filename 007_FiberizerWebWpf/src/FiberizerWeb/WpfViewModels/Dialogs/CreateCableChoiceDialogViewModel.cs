/*
 * Holds two independent choices for creating a cable, and each setter raises change notification
 * only when its value differs.
 */
using Fiberizer.Common;

namespace FiberizerWeb.ViewModels.Dialogs
{
    public class CreateCableChoiceDialogViewModel : ScreenDialogViewModel
    {
        public bool CreateInMyNetwork
        {
            get => _createInMyNetwork;
            set
            {
                if (_createInMyNetwork == value)
                    return;
                _createInMyNetwork = value;
                NotifyOfPropertyChange(()=> CreateInMyNetwork);
            }
        }

        public bool CreateInstance
        {
            get => _createInstance;
            set
            {
                if (_createInstance == value)
                    return;
                _createInstance = value;
                NotifyOfPropertyChange(() => CreateInstance);
            }
        }

        private bool _createInMyNetwork;
        private bool _createInstance;
        
        public CreateCableChoiceDialogViewModel()
        {
            // OK is enabled at once; CreateInMyNetwork starts checked and CreateInstance stays
            // false.
            CanOk = true;
            CreateInMyNetwork = true;
        }
    }
}
