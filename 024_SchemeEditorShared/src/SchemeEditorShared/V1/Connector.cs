namespace SchemeEditorShared.V1
{
    /// <summary>
    /// Splice / Coupler
    /// </summary>
    public class Connector : SchemeElement
    {
        /// <summary>
        /// Element name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Value from 0 to 1
        /// </summary>
        public double? Reflectance { get; set; }

        /// <summary>
        /// Value from 0 to 1
        /// </summary>
        public double? LossInDb { get; set; }

        /// <summary>
        /// Number of connector outputs
        /// </summary>
        public int NumberOfPorts { get; set; }

        /// <summary>
        /// Port parameters
        /// </summary>
        public PortParametersCollection PortParameters { get; set; }
    }
}
