/*
 * Holds only a display name for a related file.
 */
namespace FiberizerWeb.ViewModels
{
    public class RelatedFileViewModel
    {
        public string Name { get; set; }
    }
}
