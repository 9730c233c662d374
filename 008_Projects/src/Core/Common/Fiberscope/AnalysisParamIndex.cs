/*
 * Numbers the parameter sets for IEC 61300-3-35 edition 1 and 2 profiles, with extra alias names
 * for the angled sets.
 */
namespace Fiberizer.Common.Fiberscope
{
    public enum AnalysisParamIndex : uint
    {
        // IEC61300-3-35 edition 1
        PcSmRl45 = 1,
        ApcSm = 2,
        PcSmRl26 = 3,
        PcMm = 4,
        // IEC61300-3-35 edition 2
        IECv2PcSmRl45 = 5,
        IECv2ApcSm = 6,
        IECv2PcSmRl26 = 7,
        IECv2PcMm = 8,
        /// <summary>
        /// Aliases share their target's value, so they compare equal to it, and ToString may return
        /// either name.
        /// </summary>
        APC = ApcSm,
        Angled = IECv2ApcSm,
        StrandProfileApc = ApcSm,
        FiberEndfaceProfileApc = IECv2ApcSm
    }
}
