using FiberizerApi.DAL.Models.FileType;

namespace Fiberizer.Dal.Models
{
    /// <summary>
    /// How a file listing is limited and sorted: the file types, and an order string
    /// of comma-separated properties each with an optional DESC ("Type DESC,Name").
    /// </summary>
    public class FileQuerySettings
    {
        public FileQuerySettings(FileTypeFilter typeFilter, string orderString = null)
        {
            TypeFilter = typeFilter;
            OrderString = orderString;
        }

        public FileTypeFilter TypeFilter { get; set; }

        public string OrderString { get; set; }
    }
}
