namespace FiberizerWeb.ViewModels
{
    // The placeholder child of a tree node whose children are still loading.
    public class LoadingCollectionViewModel : CollectionViewModel
    {
        public LoadingCollectionViewModel()
        {
            // The placeholder stands for no real item, so it must not be selectable.
            DisableSelection = true;
        }
    }
}
