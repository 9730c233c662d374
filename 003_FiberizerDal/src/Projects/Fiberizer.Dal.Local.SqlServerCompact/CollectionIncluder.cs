namespace Fiberizer.Dal.Models
{
    /// <summary>
    /// Mapper doen't support query depth
    /// so, basically, Include().Select... is a crutial hack to access
    /// ORM colleciton and child collections
    /// </summary>
    public class CollectionIncluder
    {
        /// <summary>
        /// Entities: Collection, File, File
        /// </summary>
        public bool Tree;
        /// <summary>
        /// Entities: Collection, Forwards
        /// </summary>
        public bool Parents;
    }
}
