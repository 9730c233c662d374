/*
 * Dialog view model whose Preview flags a preview request, then forces OK.
 */
namespace FiberizerWeb.ViewModels.Dialogs
{
    public class GenerateBidirViewModel : NameActionDialogViewModel
    {
        public bool IsPreviewRequested { get; set; }

        public void Preview()
        {
            // Set first, so anything ForceOk triggers already sees the flag as true.
            IsPreviewRequested = true;
            ForceOk();
        }
    }
}
