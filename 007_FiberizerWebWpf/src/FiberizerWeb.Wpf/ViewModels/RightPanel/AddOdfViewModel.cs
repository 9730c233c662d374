/*
 * Wraps an `OdfViewModel` for naming in the right panel: `Name` reads and writes the wrapped
 * object's `AnotherName` directly, and OK is enabled only while that name is non-empty.
 */
namespace FiberizerWeb.ViewModels.RightPanel
{
    public class AddOdfViewModel : OverlapRightPanelViewModel
    {
        public OdfViewModel OdfViewModel { get; private set; }

        public string Name
        {
            // There is no backing field, so the constructor's `OdfViewModel` must be non-null
            // before `Name` or `CanOk` is read.
            get { return OdfViewModel.AnotherName; }
            set
            {
                if (OdfViewModel.AnotherName == value)
                {
                    return;
                }
                OdfViewModel.AnotherName = value;
                NotifyOfPropertyChange(() => Name);
                NotifyOfPropertyChange(() => CanOk);
            }
        }

        public override bool CanOk
        {
            get { return !string.IsNullOrEmpty(Name); }
        }

        public AddOdfViewModel(OdfViewModel odfViewModel)
        {
            OdfViewModel = odfViewModel;
        }
    }
}
