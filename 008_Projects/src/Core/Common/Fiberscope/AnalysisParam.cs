/*
 * Data holders for one inspection parameter set. AnalysisLimit is a size range plus a maximum
 * count, and AnalysisLimits groups one limit per zone (core, cladding, adhesive, contact).
 * AnalysisParam joins scratch limits, defect limits, diameters, a multimode flag, display names,
 * and the index AnalysisFactory uses for lookup.
 */
namespace Fiberizer.Common.Fiberscope
{
    public class AnalysisLimit
    {
        public AnalysisLimit(double sizeMin, double sizeMax, int countMax)
        {
            SizeMin = sizeMin;
            SizeMax = sizeMax;
            CountMax = countMax;
        }

        #region Properties

        /// <summary>
        /// [SizeMin; SizeMax]
        /// </summary>
        public double SizeMin { get; set; }

        /// <summary>
        /// [SizeMin; SizeMax]
        /// </summary>
        public double SizeMax { get; set; }

        /// <summary>
        /// Upper bound on the significant count. FiberscopeData.IsPass compares Triplet.Significant
        /// against it and separately requires zero critical items.
        /// </summary>
        public int CountMax { get; set; }

        #endregion
    }

    public class AnalysisLimits
    {
        public AnalysisLimit Core { get; set; }
        public AnalysisLimit Cladding { get; set; }
        public AnalysisLimit Adhesive { get; set; }
        public AnalysisLimit Contact { get; set; }
    }

    public class AnalysisParam
    {
        // Geometry
        public FiberDiameters Diameters { get; set; }

        // Criteria
        public AnalysisLimits DefectLimits { get; set; }
        public AnalysisLimits ScratchLimits { get; set; }

        // Type
        public bool MultiMode { get; set; }

        // Info
        public string FullName { get; set; }
        public string ShortName { get; set; }

        /// <summary>
        /// Key for AnalysisFactory lookups, and the number written after "AnalysisParam" in the
        /// serialized text.
        /// </summary>
        public AnalysisParamIndex Index { get; set; }
    }
}
