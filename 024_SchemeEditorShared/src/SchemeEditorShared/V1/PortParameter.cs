namespace SchemeEditorShared.V1
{
    /// <summary>
    /// Implent losses of connector port
    /// </summary>
    public class PortParameter
    {
        /// <summary>
        /// Loss, dB
        /// If null, port parameter is equal previous port parameter in collection
        /// </summary>
        public double? LossInDb { get; set; }
    }
}
