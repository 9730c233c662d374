/*
 * Adds a Preview action that sets IsPreviewRequested and then calls ForceOk.
 */
namespace FiberizerWeb.ViewModels.Dialogs
{
    public class CreateLinkMapViewModel : NameActionDialogViewModel
    {
        public bool IsPreviewRequested { get; set; }

        public void Preview()
        {
            IsPreviewRequested = true;
            ForceOk();
        }
    }
}
