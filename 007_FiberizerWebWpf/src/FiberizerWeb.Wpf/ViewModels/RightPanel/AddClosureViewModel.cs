/*
 * Edits a closure's name in the panel. Name reads and writes the wrapped ClosureViewModel's
 * AnotherName, and each real change also re-raises CanOk. Ok is therefore enabled only while the
 * name is non-empty.
 */
namespace FiberizerWeb.ViewModels.RightPanel
{
    // The form of a closure: its name.
    public class AddClosureViewModel : OverlapRightPanelViewModel
    {
        public ClosureViewModel ClosureViewModel { get; private set; }

        public string Name
        {
            get { return ClosureViewModel.AnotherName; }
            set
            {
                // An equal value returns early, so no change notification is raised.
                if (ClosureViewModel.AnotherName == value)
                {
                    return;
                }
                ClosureViewModel.AnotherName = value;
                NotifyOfPropertyChange(() => Name);
                NotifyOfPropertyChange(() => CanOk);
            }
        }

        public override bool CanOk
        {
            get { return !string.IsNullOrEmpty(Name); }
        }

        public AddClosureViewModel(ClosureViewModel closureViewModel)
        {
            ClosureViewModel = closureViewModel;
        }
    }
}
