namespace FiberizerWeb.ViewModels
{
    // The order of the files panel.
    public enum OrderBy
    {
        Name,
        DateEdit,
        Type
    }
}
