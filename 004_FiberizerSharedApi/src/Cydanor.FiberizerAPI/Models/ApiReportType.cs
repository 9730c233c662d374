namespace FiberizerApi.Shared.Models
{
    public enum ApiReportType : byte
    {
        /// <summary>
        ///     (0) Undefined
        /// </summary>
        Unknown = 0,

        /// <summary>
        ///     (1) Sor file
        /// </summary>
        Sor = 1,

        /// <summary>
        ///     (2) Fiberscope
        /// </summary>
        Fiberscope = 2,

        /// <summary>
        ///     (3) OLTS
        /// </summary>
        Olts = 3,

        /// <summary>
        ///     (4) Bidir report
        /// </summary>
        Bidir = 4,

        /// <summary>
        ///     (5) VPort (VPM150) trace
        /// </summary>
        VScout = 5,

        /// <summary>
        /// (6) OLTS Veex
        /// </summary>
        OltsVeex = 6,

        FiberscopeMpoView = 7,

        SorsGrouped = 8,

        Olts2 = 9,

        /// <summary>
        /// Full batch test (all traces captured from unit)
        /// </summary>
        SorBatches = 10,

        /// <summary>
        /// PlatformOTDR batch, it is similar to the SoR, but can contain up to 255 SoR file events
        /// </summary>
        PlatformOTDR = 11,

        Sweep = 12,

        // The names the report generator (005) gives the template types.
        Undefined = Unknown,
        Otdr = Sor,
        TracesGroupedByKeyEvents = Bidir,
        P2PBidirSplice = SorsGrouped,
        P2POneWaySplice = SorBatches,
        FiberscopeSummary = FiberscopeMpoView,
        OpticalTester = OltsVeex,
        OpticalTester2 = Olts2,
        OpticalTester2Wizards = Sweep,
        VScoutReport = VScout,
        PlatformOtdr = PlatformOTDR
    }
}
