/*
 * Lists six optical connector kinds, each with a DisplayName attribute giving a readable label
 * such as FC/UPC or ST/APC for display.
 */
using Fiberizer.Common;

namespace InventoryProj.Common.PCL.Models {
    // when modifying consider changing serialization/deserialization in DB
    public enum OpticalConnectorType {
        [DisplayName("FC/UPC")]
        FcUpc,
        [DisplayName("SC/UPC")]
        ScUpc,
        [DisplayName("ST/UPC")]
        StUpc,
        [DisplayName("FC/APC")]
        FcApc,
        [DisplayName("SC/APC")]
        ScApc,
        [DisplayName("ST/APC")]
        StApc
    }
}
