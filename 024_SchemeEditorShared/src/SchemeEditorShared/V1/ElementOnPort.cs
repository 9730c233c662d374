using System.Diagnostics;

namespace SchemeEditorShared.V1
{
    /// <summary>
    /// Node on graph tree
    /// </summary>
    [DebuggerDisplay("Id={Id}, Port={Port}")]
    public struct ElementOnPort
    {
        /// <summary>
        /// Id of element
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Connector port. Expected only if previous element is a connector
        /// </summary>
        public int? Port { get; set; }
    }
}
