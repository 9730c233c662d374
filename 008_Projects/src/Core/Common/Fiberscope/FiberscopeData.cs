/*
 * Holds one fibre end-face inspection result: per-zone counts of defects and scratches as
 * triplets, scope and conclusion codes, identifiers, and the AnalysisParam chosen for it. Init
 * must run after Analysis and the triplets are set. It turns each zone's counts and limit into a
 * Defect row of display strings plus a pass flag, and stores the rows in DefectSummary. Zones A to
 * D line up with the core, cladding, adhesive and contact limits.
 */
using System;

namespace Fiberizer.Common.Fiberscope
{
    /// <summary>
    /// One display row, holding strings ready for output rather than numbers, plus a pass flag.
    /// </summary>
    public class Defect
    {
        public string Criteria { get; set; }
        public string Threshold { get; set; }
        public string Count { get; set; }

        public bool IsPass { get; set; }

        public Defect()
        {
            // Rows built for the 9999 placeholder return before IsPass is computed, so they keep
            // this true value.
            IsPass = true;
        }
    }

    public class DefectSummary
    {
        public Defect AScratches { get; set; }
        public Defect ADefects { get; set; }
        public Defect BScratches { get; set; }
        public Defect BDefects { get; set; }
        public Defect CScratches { get; set; }
        public Defect CDefects { get; set; }
        public Defect DScratches { get; set; }
        public Defect DDefects { get; set; }
    }

    public class FiberscopeData
    {
        #region Properties

        public bool MultiMode { get; set; }
        public FiberscopeType Scope { get; set; }
        public bool RectMode { get; set; }
        public AnalyserConclusion Conclusion { get; set; }
        public bool AllowAnalysis { get; set; }

        public Triplet AScratches { get; set; }
        public Triplet ADefects { get; set; }
        public Triplet BScratches { get; set; }
        public Triplet BDefects { get; set; }
        public Triplet CScratches { get; set; }
        public Triplet CDefects { get; set; }
        public Triplet DScratches { get; set; }
        public Triplet DDefects { get; set; }

        public AnalysisParam Analysis { get; set; }

        public string JobId { get; set; }
        public string CableId { get; set; }
        public string FiberId { get; set; }
        public string TraceId { get; set; }
        public AnalysisParamIndex AnalysisParamIndex { get; set; }

        // Internal properties
        public int Index { get; set; }
        public int ResultVersion { get; set; }
        public bool Vs500ZoomBig { get; set; }

        public DefectSummary DefectSummary { get; set; }

        #endregion

        #region Enum

        /// <summary>
        /// Members without an initializer count up from 0. The last three are aliases of No_Info,
        /// Pass and Fail, so a default or zero value reads as No_Info.
        /// </summary>
        public enum AnalyserConclusion
        {
            No_Info, // No job analysis info at all
            Pass,
            Fail,
            No_Centre,
            No_Focus,
            No_Fiber,
            Shake,
            Not_defined = No_Info,
            Passed = Pass,
            Failed = Fail
        }

        public enum FiberscopeType
        {
            /// <summary>
            /// First member, so it is the default value. The text serializer writes it as 1, which
            /// the parser reads back as LigtelChn200.
            /// </summary>
            Ligtel,
            LigtelChnJdsu,
            LigtelChn200,
            OdmVis400D,
            UvcJdsu,
            Anritsu,
            UnknownFiberscope,
        }

        #endregion

        #region Internal Types

        /// <summary>
        /// Counts for one zone. Only Critical and Significant affect the display and the pass
        /// state; Ignorable is only stored and serialized.
        /// </summary>
        public class Triplet
        {
            public Triplet(int critical, int ignorable, int significant)
            {
                Critical = critical;
                Ignorable = ignorable;
                Significant = significant;
            }

            public int Critical { get; set; }
            public int Ignorable { get; set; }
            public int Significant { get; set; }
        }

        #endregion

        public void Init()
        {
            // Reads Analysis once. A null Analysis, or a null limit group inside it, makes the
            // matching rows null instead of throwing.
            var analysis = Analysis;
            DefectSummary = new DefectSummary
            {
                AScratches = GetDefectViewModel(AScratches, analysis?.ScratchLimits?.Core),
                ADefects = GetDefectViewModel(ADefects, analysis?.DefectLimits?.Core),
                BScratches = GetDefectViewModel(BScratches, analysis?.ScratchLimits?.Cladding),
                BDefects = GetDefectViewModel(BDefects, analysis?.DefectLimits?.Cladding),
                CScratches = GetDefectViewModel(CScratches, analysis?.ScratchLimits?.Adhesive),
                CDefects = GetDefectViewModel(CDefects, analysis?.DefectLimits?.Adhesive),
                DScratches = GetDefectViewModel(DScratches, analysis?.ScratchLimits?.Contact),
                DDefects = GetDefectViewModel(DDefects, analysis?.DefectLimits?.Contact)
            };
        }

        /// <summary>
        /// Chooses among three layouts from the limit: both sizes 9999 gives "-" cells, equal sizes
        /// or only SizeMax 9999 gives one row, and otherwise two rows. For a (2,5,5) limit with
        /// Triplet(1,0,3), the criteria are "[2;5]\n[5;∞]", the threshold is "5\n0", the count is
        /// "3\n1", and IsPass is false because Critical is 1.
        /// </summary>
        private Defect GetDefectViewModel(Triplet defects, AnalysisLimit limits)
        {
            if (limits == null)
                return null;

            var result = new Defect();
            // Checked before the null test on defects, so zones with the placeholder limit work
            // even when no triplet was set for them. This covers adhesive in every factory entry,
            // and the old text format never fills the C triplets.
            if (Math.Abs(limits.SizeMin - limits.SizeMax) < 0.01 && Math.Abs(limits.SizeMax - 9999) < 0.01)
            {
                result.Criteria = "-";
                result.Threshold = "-";
                result.Count = "-";
                return result;
            }

            if (defects == null) throw new ArgumentException(nameof(defects));

            // Single-row case. With equal sizes, such as (3,3,0), the row shows threshold 0 and
            // the critical count. With SizeMax 9999, such as (0,9999,4), it shows CountMax and the
            // significant count.
            if (Math.Abs(limits.SizeMin - limits.SizeMax) < 0.01 || Math.Abs(limits.SizeMax - 9999) < 0.01)
            {
                result.Criteria = $"[{limits.SizeMin};∞]";
                result.Threshold = (Math.Abs(limits.SizeMax - 9999) < 0.01 ? limits.CountMax : 0).ToString();
                result.Count = (Math.Abs(limits.SizeMax - 9999) < 0.01 ? defects.Significant : defects.Critical).ToString();
                result.IsPass = IsPass(defects, limits);
            }
            else
            {
                result.Criteria = $"[{limits.SizeMin};{limits.SizeMax}]" + "\n" + $"[{limits.SizeMax};∞]";
                result.Threshold = limits.CountMax + "\n" + 0;
                result.Count = defects.Significant + "\n" + defects.Critical;
                result.IsPass = IsPass(defects, limits);
            }

            return result;
        }

        private static bool IsPass(Triplet defects, AnalysisLimit limits)
        {
            // The same rule applies in every layout: no critical items at all, and no more
            // significant items than CountMax. Ignorable never counts.
            return defects.Critical <= 0 && defects.Significant <= limits.CountMax;
        }
    }
}
