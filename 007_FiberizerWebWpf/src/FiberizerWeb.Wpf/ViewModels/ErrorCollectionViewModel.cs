/*
 * A collection item that sets DisableSelection, so it never becomes selected.
 */
namespace FiberizerWeb.ViewModels
{
    public class ErrorCollectionViewModel : CollectionViewModel
    {
        public ErrorCollectionViewModel()
        {
            DisableSelection = true;
        }
    }
}
