/*
 * Adds no members to NameActionDialogViewModel and takes all its behavior from it.
 */
namespace FiberizerWeb.ViewModels.Dialogs
{
    public class CreateCompareManyViewModel : NameActionDialogViewModel
    {
        public CreateCompareManyViewModel()
        {
        }
    }
}
