/*
 * Builds a fixed table of eight inspection parameter sets once, in the static constructor, and
 * answers lookups into it. Two private builders each return four AnalysisParam entries, one group
 * per set of fibre diameters. The constructor joins them with the v1 group first, so the first v1
 * entry becomes DefaultAnalysisParam. Lookups go by AnalysisParamIndex, and IsAnalysisParamExist
 * should be asked before GetAnalysisParam, which throws when no entry or more than one entry
 * matches. Every caller receives the same shared objects, so changing a returned AnalysisParam, or
 * the list from GetAllAnalysisParams, changes what all later lookups see.
 */
using System.Collections.Generic;
using System.Linq;

namespace Fiberizer.Common.Fiberscope
{
    public static class AnalysisFactory
    {
        #region Fields

        /// <summary>
        /// Filled only by the static constructor. The order of entries matters because
        /// DefaultAnalysisParam is taken from the front.
        /// </summary>
        private static readonly List<AnalysisParam> _params;

        #endregion

        #region Properties

        /// <summary>
        /// Set once to the first v1 entry, which has index PcSmRl45 and diameters 25/120/130/250.
        /// </summary>
        public static AnalysisParam DefaultAnalysisParam { get; }

        #endregion

        /// <summary>
        /// Runs before the first use of any member, so every lookup sees the complete list. An
        /// exception thrown here would surface as a TypeInitializationException on every later
        /// access to the class.
        /// </summary>
        static AnalysisFactory()
        {
            var v1 = GetIECv1Params();
            var v2 = GetIECv2Params();
            // Concat keeps the v1 entries ahead of the v2 entries. Swapping the two calls would
            // change which entry becomes the default.
            _params = v1.Concat(v2).ToList();
            DefaultAnalysisParam = _params.First();
        }

        private static List<AnalysisParam> GetIECv1Params()
        {
            // Shared by the three single-mode entries of this group. The multimode entry builds
            // its own diameters, with 65 as the first value instead of 25.
            var diam = new FiberDiameters(25, 120, 130, 250);
            // A limit with 9999 as both sizes is rendered as "-" by
            // FiberscopeData.GetDefectViewModel, so zones given this value show no criteria. One
            // instance is reused by every entry of the group.
            var dummy = new AnalysisLimit(9999, 9999, 9999);

            // The core scratch limit (0,0,0) has equal sizes, so its summary row shows "[0;∞]"
            // with threshold 0 and counts only critical items. The cladding defect limit (2,5,5)
            // has different sizes below 9999, so it gives two rows: "[2;5]" allowing 5 and "[5;∞]"
            // allowing 0.
            var p1 = new AnalysisParam
            {
                Diameters = diam,
                ScratchLimits = new AnalysisLimits {
                            Core = new AnalysisLimit(0, 0, 0),
                            Cladding = new AnalysisLimit(3, 3, 0),
                            Adhesive = dummy, Contact = dummy },
                DefectLimits = new AnalysisLimits {
                            Core = new AnalysisLimit(0, 0, 0),
                            Cladding = new AnalysisLimit(2, 5, 5),
                            Adhesive = dummy, Contact = new AnalysisLimit(10, 10, 0) },
                MultiMode = false,
                Index = AnalysisParamIndex.PcSmRl45,
                FullName = "IECv1 Visual requirements for PC polished connectors,\n" + "single mode fibre, RL ≥ 45 dB",
                ShortName = "IECv1 PC, SM, RL ≥ 45 dB"
            };

            // Only the core scratch zone is checked here. SizeMax 9999 with SizeMin 0 makes the
            // summary show "[0;∞]" with threshold 4 and the significant count. The other scratch
            // zones use the 9999 placeholder and show "-".
            var p2 = new AnalysisParam
            {
                Diameters = diam,
                ScratchLimits = new AnalysisLimits {
                            Core = new AnalysisLimit(0, 9999, 4),
                            Cladding = dummy, Adhesive = dummy, Contact = dummy },
                DefectLimits = new AnalysisLimits {
                            Core = new AnalysisLimit(0, 0, 0),
                            Cladding = new AnalysisLimit(2, 5, 5),
                            Adhesive = dummy, Contact = new AnalysisLimit(10, 10, 0) },
                MultiMode = false,
                Index = AnalysisParamIndex.ApcSm,
                FullName = "IECv1 Visual requirements for angle polished connectors (APC)," + "\n" + " single mode fibre",
                ShortName = "IECv1 APC, SM"
            };

            // The cladding scratch limit (3, 9999, 3) takes the single-row form "[3;∞]" with
            // threshold 3, because only SizeMax equals 9999.
            var p3 = new AnalysisParam
            {
                Diameters = diam,
                ScratchLimits = new AnalysisLimits {
                            Core = new AnalysisLimit(0, 3, 2),
                            Cladding = new AnalysisLimit(3, 9999, 3),
                            Adhesive = dummy, Contact = dummy },
                DefectLimits = new AnalysisLimits {
                            Core = new AnalysisLimit(0, 3, 2),
                            Cladding = new AnalysisLimit(2, 5, 5),
                            Adhesive = dummy, Contact = new AnalysisLimit(10, 10, 0) },
                MultiMode = false,
                Index = AnalysisParamIndex.PcSmRl26,
                FullName = "IECv1 Visual requirements for PC polished connectors," + "\n" + " single mode fibre, RL ≥ 26 dB",
                ShortName = "IECv1 PC, SM, RL ≥ 26 dB"
            };

            // Through its PcMm index, this is the entry GetParamSimple returns for multimode data.
            var p4 = new AnalysisParam
            {
                Diameters = new FiberDiameters(65, 120, 130, 250),
                ScratchLimits = new AnalysisLimits {
                            Core = new AnalysisLimit(5, 5, 0),
                            Cladding = new AnalysisLimit(5, 5, 0),
                            Adhesive = dummy, Contact = dummy },
                DefectLimits = new AnalysisLimits {
                            Core = new AnalysisLimit(0, 5, 4),
                            Cladding = new AnalysisLimit(2, 5, 5),
                            Adhesive = dummy, Contact = new AnalysisLimit(10, 10, 0) },
                MultiMode = true,
                Index = AnalysisParamIndex.PcMm,
                FullName = "IECv1 Visual requirements for PC polished connectors," + "\n" + " multimode fibres",
                ShortName = "IECv1 PC, MM"
            };

            // The order of this list fixes the order seen in GetAllAnalysisParams and makes p1 the
            // default.
            return new List<AnalysisParam> { p1, p2, p3, p4 };
        }

        private static List<AnalysisParam> GetIECv2Params()
        {
            // This group differs from the v1 group in the middle two diameters, 115/135 instead of
            // 120/130.
            var diam = new FiberDiameters(25, 115, 135, 250);
            var dummy = new AnalysisLimit(9999, 9999, 9999);

            var p1 = new AnalysisParam
            {
                Diameters = diam,
                ScratchLimits = new AnalysisLimits {
                            Core = new AnalysisLimit(0, 0, 0),
                            Cladding = new AnalysisLimit(3, 3, 0),
                            Adhesive = dummy, Contact = dummy },
                DefectLimits = new AnalysisLimits {
                            Core = new AnalysisLimit(0, 0, 0),
                            Cladding = new AnalysisLimit(2, 5, 5),
                            Adhesive = dummy, Contact = new AnalysisLimit(10, 10, 0) },
                MultiMode = false,
                Index = AnalysisParamIndex.IECv2PcSmRl45,
                FullName = "IECv2 Visual requirements for PC polished connectors,\n" + "single mode fibre, RL ≥ 45 dB",
                ShortName = "IECv2 PC, SM, RL ≥ 45 dB"
            };

            // Unlike the v1 APC entry, the core scratch limit has an upper size of 3, so this zone
            // renders as two rows, "[0;3]" and "[3;∞]".
            var p2 = new AnalysisParam
            {
                Diameters = diam,
                ScratchLimits = new AnalysisLimits {
                            Core = new AnalysisLimit(0, 3, 4),
                            Cladding = dummy, Adhesive = dummy, Contact = dummy },
                DefectLimits = new AnalysisLimits {
                            Core = new AnalysisLimit(0, 0, 0),
                            Cladding = new AnalysisLimit(2, 5, 5),
                            Adhesive = dummy, Contact = new AnalysisLimit(10, 10, 0) },
                MultiMode = false,
                Index = AnalysisParamIndex.IECv2ApcSm,
                FullName = "IECv2 Visual requirements for angle polished connectors (APC)," + "\n" + " single mode fibre",
                ShortName = "IECv2 APC, SM"
            };

            // The cladding defect limit (5,10,5) and the contact defect limit (20,30,5) both have
            // different sizes below 9999, so each renders as two criteria rows.
            var p3 = new AnalysisParam
            {
                Diameters = diam,
                ScratchLimits = new AnalysisLimits {
                            Core = new AnalysisLimit(0, 3, 2),
                            Cladding = new AnalysisLimit(3, 9999, 3),
                            Adhesive = dummy, Contact = dummy },
                DefectLimits = new AnalysisLimits {
                            Core = new AnalysisLimit(0, 0, 0),
                            Cladding = new AnalysisLimit(5, 10, 5),
                            Adhesive = dummy, Contact = new AnalysisLimit(20, 30, 5) },
                MultiMode = false,
                Index = AnalysisParamIndex.IECv2PcSmRl26,
                FullName = "IECv2 Visual requirements for PC polished connectors," + "\n" + " single mode fibre, RL ≥ 26 dB",
                ShortName = "IECv2 PC, SM, RL ≥ 26 dB"
            };

            // Multimode entry of the v2 group. GetParamSimple never returns it, because it only
            // asks for PcMm.
            var p4 = new AnalysisParam
            {
                Diameters = new FiberDiameters(65, 115, 135, 250),
                ScratchLimits = new AnalysisLimits {
                            Core = new AnalysisLimit(3, 3, 0),
                            Cladding = new AnalysisLimit(5, 5, 0),
                            Adhesive = dummy, Contact = dummy },
                DefectLimits = new AnalysisLimits {
                            Core = new AnalysisLimit(0, 5, 4),
                            Cladding = new AnalysisLimit(5, 10, 5),
                            Adhesive = dummy, Contact = new AnalysisLimit(20, 30, 5) },
                MultiMode = true,
                Index = AnalysisParamIndex.IECv2PcMm,
                FullName = "IECv2 Visual requirements for PC polished connectors," + "\n" + " multimode fibres",
                ShortName = "IECv2 PC, MM"
            };

            return new List<AnalysisParam> { p1, p2, p3, p4 };
        }

        /// <summary>
        /// Uses Enumerable.Single, which throws InvalidOperationException when no entry, or more
        /// than one entry, carries the index. For indexes read from stored data, check
        /// IsAnalysisParamExist first, as FiberscopeDataHelpers does.
        /// </summary>
        public static AnalysisParam GetAnalysisParam(AnalysisParamIndex index)
        {
            return _params.Single(x => x.Index == index);
        }

        /// <summary>
        /// Linear scan of the eight entries that returns on the first match.
        /// </summary>
        public static bool IsAnalysisParamExist(AnalysisParamIndex index)
        {
            foreach (var param in _params)
            {
                if (param.Index == index)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the internal list itself, not a copy. Adding, removing or reordering entries
        /// through it changes every later lookup and the value of GetCount.
        /// </summary>
        public static List<AnalysisParam> GetAllAnalysisParams()
        {
            return _params;
        }

        public static int GetCount()
        {
            return _params.Count;
        }

        // Get param for server side
        public static AnalysisParam GetParamSimple(bool isMultiMode)
        {
            // Returns the PcMm entry for multimode data when present. Every other case, including
            // single-mode data, falls back to DefaultAnalysisParam (PcSmRl45) and never to a v2
            // entry.
            if (isMultiMode && IsAnalysisParamExist(AnalysisParamIndex.PcMm))
                return GetAnalysisParam(AnalysisParamIndex.PcMm);
            return DefaultAnalysisParam;
        }
    }
}
