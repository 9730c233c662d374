namespace FiberizerApi.Shared.Models
{
    /// <summary>
    /// Type of resource for share
    /// </summary>
    public enum ApiLinkToShareType
    {
        /// <summary>
        /// Just file
        /// </summary>
        File,

        /// <summary>
        /// Collection of links
        /// </summary>
        Collection,

        /// <summary>
        /// A file of the project
        /// </summary>
        Project = File
    }
}
