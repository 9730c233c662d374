namespace Fiberizer.Dal.Models
{
    /// <summary>
    /// Mapper doen't support query depth
    /// so, basically, Include().Select... is a crutial hack to access
    /// ORM colleciton and child collections
    /// </summary>
    public class FileIncluder
    {
        /// <summary>
        /// Entities: File, ContentFileRelation
        /// </summary>
        public bool Relations;
        /// <summary>
        /// Entities: File, Collection.
        /// </summary>
        public bool Collection;
        /// <summary>
        /// Entities: File, Collaterals Location, refractive index.
        /// </summary>
        public bool Location;
        /// <summary>
        /// Entities: File, OtherEnd.
        /// </summary>
        public bool OtherEnd;
        /// <summary>
        /// Entities: File, ForeignData.
        /// </summary>
        public bool Foreign;
        /// <summary>
        /// Entities: File, SorProperties, SchemeEditorUiParameters.
        /// </summary>
        public bool UiParameters;
    }
}
