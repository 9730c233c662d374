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

        // Names the program and its templates use (GetTemplateType); those of a kind above share its value.
        Undefined = Unknown,
        None = Unknown,
        Otdr = Sor,
        Scout = Sor,
        FiberScope = Fiberscope,
        OlmOls = Olts,
        TracesGroupedByKeyEvents = Bidir,
        TestReport = Bidir,
        FiberView = Bidir,
        VScoutReport = VScout,
        OpticalTester = OltsVeex,
        OltsTable = OltsVeex,
        ExfoOls = OltsVeex,
        FiberscopeSummary = FiberscopeMpoView,
        FiberMicro = FiberscopeMpoView,
        P2PBidirSplice = SorsGrouped,
        OtdrVerticalSmart = SorsGrouped,
        OpticalTester2 = Olts2,
        OltsPassFail = Olts2,
        P2POneWaySplice = SorBatches,
        Smart4 = SorBatches,
        MpoView = SorBatches,
        PlatformOtdr = PlatformOTDR,
        OpticalTester2Wizards = Sweep,
        OltsWp = Sweep,
        BrasatorOlts = Sweep,
        LinkMap = 20,
        OpticalTesterProvBrasator = 26,
        ChekedSorFileList = 27,
        OtdrVisualization = 28,
        NetworkOtdr = 29,
        NetworkOlts = 30,
        NetworkFailedConnections = 31,
        End2EndOlts = 32,
        End2EndBidir = 33,
        SorFileForResults = 34,
        ScanReport = 35,


        Sweep = 12
    }
}
