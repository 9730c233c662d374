/*
 * Holds the Supplier Parameters block: the Id and seven text fields naming the supplier,
 * mainframe, optical module and software, and can copy itself.
 */
using Brasazo.SharedCommons.SorSerialization;

namespace Brasazo.SorExaminer.OtdrDataFormat.Structures
{
    /// <summary>   Supplier Parameters (SupParams). </summary>
    public sealed class SupplierParametersBlock : ICloneable<SupplierParametersBlock>
    {
        [Revision(200)] [Expected("SupParams")] public string Id;
        [Revision(100)] public string SupplierName;
        [Revision(100)] public string OtdrMainframeId;
        [Revision(100)] public string OtdrMainframeSerialNumber;
        [Revision(100)] public string OpticalModuleId;
        [Revision(100)] public string OpticalModuleSerialNumber;
        [Revision(100)] public string SoftwareRevision;
        [Revision(100)] public string Other;

        // Named by the AutoMapper profiles, not stored in the block.
        public string Origin { get; set; }

        public static SupplierParametersBlock Default => new SupplierParametersBlock();

        /// <summary>
        /// Explicit implementation, reachable only through an
        /// ICloneable&lt;SupplierParametersBlock&gt; reference. MemberwiseClone copies shallowly,
        /// but every field is a string, so assigning a field on the copy leaves the original
        /// unchanged.
        /// </summary>
        SupplierParametersBlock ICloneable<SupplierParametersBlock>.Clone()
        {
            return (SupplierParametersBlock)MemberwiseClone();
        }
    }
}
