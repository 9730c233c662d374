namespace FiberizerWeb.ViewModels.Dialogs
{
    // A report of several parts: one file, or a file per part.
    public enum StoreOnDiskStrategy
    {
        Single,
        SeparateFiles
    }
}
