/*
 * Converts fiberscope results between stored text and FiberscopeData. ParseFiberscopeData accepts
 * either a space-separated record beginning with "Ver:_" or JSON read by Newtonsoft.Json. It then
 * attaches an AnalysisParam from AnalysisFactory and calls Init, so DefectSummary is ready.
 * SerializeFiberscopeData writes only the space-separated record, always tagged version 3, with
 * tokens placed so the old-format parser finds each value at a fixed position after splitting on
 * spaces.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace Fiberizer.Common.Fiberscope
{
    public static class FiberscopeDataHelpers
    {
        #region Methods

        public static FiberscopeData ParseFiberscopeData(string data)
        {
            // Null or empty input yields a bare object with no Analysis and no DefectSummary,
            // because Init is skipped.
            if (string.IsNullOrEmpty(data))
                return new FiberscopeData();

            // The prefix test ignores case, and any other text goes to the JSON path.
            var res = data.StartsWith("Ver:_", StringComparison.InvariantCultureIgnoreCase)
                ? ParseFiberscopeDataOldFormat(data)
                : JsonConvert.DeserializeObject<FiberscopeData>(data);

            // From version 3 on, the record names its parameter set. An unknown index leaves
            // Analysis as parsed: null on the text path, or whatever the JSON held.
            if (res.ResultVersion >= 3)
            {
                if (AnalysisFactory.IsAnalysisParamExist(res.AnalysisParamIndex))
                    res.Analysis = AnalysisFactory.GetAnalysisParam(res.AnalysisParamIndex);
            }
            else
            {
                // Older records carry only the multimode flag, so the choice is limited to PcMm or
                // the default entry.
                res.Analysis = AnalysisFactory.GetParamSimple(res.MultiMode);
            }

            // Must follow the Analysis assignment, because Init reads the limits from it.
            res.Init();
            return res;
        }

        private static FiberscopeData ParseFiberscopeDataOldFormat(string data)
        {
            var result = new FiberscopeData();

            if (string.IsNullOrEmpty(data))
                return result;

            // Splits on single spaces only, so newlines stay inside tokens. The version marker and
            // the first label form token 0, and values such as "3\n" still parse because int.Parse
            // allows trailing white space.
            var lst = data.Split(' ').ToList();
            var trimmedString = lst[lst.Count - 1];
            // Everything from the first NUL in the last token is dropped, so trailing padding does
            // not break int.Parse on the final value.
            var foundTrailEmpty = trimmedString.IndexOf("\0", StringComparison.Ordinal);
            if (foundTrailEmpty != -1)
                trimmedString = trimmedString.Substring(0, foundTrailEmpty);
            lst[lst.Count - 1] = trimmedString;

            //Previous versions don't contain a string "Ver:_"
            var verLst = lst[0].Split(new[] { '_' }).ToList();
            // For token 0 "Ver:_3_\naDef:", the split gives "Ver:", "3" and "\naDef:", so the
            // version is 3. With fewer than three parts, the version stays 0.
            if (verLst.Count > 2)
                result.ResultVersion = int.Parse(verLst[1]);

            // Index 25, the multimode flag, is the last value every version needs. Fields at 27 to
            // 35 are read only when the version calls for them.
            if (lst.Count < 26)
                throw new Exception("no fiberscope data is present");
            // Defects
            result.ADefects = new FiberscopeData.Triplet(int.Parse(lst[1]), int.Parse(lst[2]), int.Parse(lst[3]));
            // Each zone takes three values after its label, so the zones start at tokens 1, 5, 9,
            // 13, 17 and 21, in the order aDef, aScr, bDef, bScr, dDef, dScr. The C triplets stay
            // null.
            result.AScratches = new FiberscopeData.Triplet(int.Parse(lst[5]), int.Parse(lst[6]), int.Parse(lst[7]));
            result.BDefects = new FiberscopeData.Triplet(int.Parse(lst[9]), int.Parse(lst[10]), int.Parse(lst[11]));
            result.BScratches = new FiberscopeData.Triplet(int.Parse(lst[13]), int.Parse(lst[14]), int.Parse(lst[15]));
            result.DDefects = new FiberscopeData.Triplet(int.Parse(lst[17]), int.Parse(lst[18]), int.Parse(lst[19]));
            result.DScratches = new FiberscopeData.Triplet(int.Parse(lst[21]), int.Parse(lst[22]), int.Parse(lst[23]));
            // Nonzero means multimode. For records older than version 3, this flag picks the
            // parameter set.
            result.MultiMode = int.Parse(lst[25]) != 0;

            if (result.ResultVersion >= 1) //Version 1 and above
            {
                // Fiberscope type
                // 5 should be ANRITSU
                int fiberscopeType = int.Parse(lst[27]);
                // Codes map to scope types as the serializer writes them, and 0 or any unknown
                // code gives UnknownFiberscope. Ligtel is never produced, because its code 1 reads
                // back as LigtelChn200.
                switch (fiberscopeType)
                {
                    case 1:
                        result.Scope = FiberscopeData.FiberscopeType.LigtelChn200;
                        break;
                    case 2:
                        result.Scope = FiberscopeData.FiberscopeType.OdmVis400D;
                        break;
                    case 3:
                        result.Scope = FiberscopeData.FiberscopeType.LigtelChnJdsu;
                        break;
                    case 4:
                        result.Scope = FiberscopeData.FiberscopeType.UvcJdsu;
                        break;
                    case 5:
                        result.Scope = FiberscopeData.FiberscopeType.Anritsu;
                        break;
                    default:
                        result.Scope = FiberscopeData.FiberscopeType.UnknownFiberscope;
                        break;
                }
                result.RectMode = int.Parse(lst[29]) != 0;

                // Result
                int conclusion = int.Parse(lst[31]);
                // Codes 1 to 6 mirror the serializer's Concl values, and anything else, including
                // 0, gives No_Info.
                switch (conclusion)
                {
                    case 1:
                        result.Conclusion = FiberscopeData.AnalyserConclusion.Pass;
                        break;
                    case 2:
                        result.Conclusion = FiberscopeData.AnalyserConclusion.Fail;
                        break;
                    case 3:
                        result.Conclusion = FiberscopeData.AnalyserConclusion.No_Centre;
                        break;
                    case 4:
                        result.Conclusion = FiberscopeData.AnalyserConclusion.No_Focus;
                        break;
                    case 5:
                        result.Conclusion = FiberscopeData.AnalyserConclusion.No_Fiber;
                        break;
                    case 6:
                        result.Conclusion = FiberscopeData.AnalyserConclusion.Shake;
                        break;
                    default:
                        result.Conclusion = FiberscopeData.AnalyserConclusion.No_Info;
                        break;
                }
            }
            else
            {
                // Version 0 records carry no scope, rectangle or conclusion fields, so neutral
                // values are set.
                result.Scope = FiberscopeData.FiberscopeType.UnknownFiberscope;
                result.RectMode = false;
                result.Conclusion = FiberscopeData.AnalyserConclusion.No_Info;
            }

            // Technical result (table validity)
            result.AllowAnalysis = (result.ResultVersion < 2 || int.Parse(lst[33]) != 0);

            // analysis param id
            if (result.ResultVersion >= 3)
                result.AnalysisParamIndex = (AnalysisParamIndex)(uint)int.Parse(lst[35]);

            return result;
        }

        public static string SerializeFiberscopeData(FiberscopeData data)
        {
            // Built by concatenation in a fixed order, where the spaces before each label and
            // between values produce the token positions the parser reads. For example, Multi is
            // token 24 and its value token 25. The six A, B and D triplets must be non-null. The C
            // zone and the identifiers are not written, and the last field prefers Analysis.Index
            // over AnalysisParamIndex.
            var val = "";

            // Version number
            val += $"Ver:_{3}_\n";

            // Defects
            val += "aDef: " + data.ADefects.Critical + " " + data.ADefects.Ignorable + " " + data.ADefects.Significant + "\n";
            val += " aScr: " + data.AScratches.Critical + " " + data.AScratches.Ignorable + " " + data.AScratches.Significant + "\n";
            val += " bDef: " + data.BDefects.Critical + " " + data.BDefects.Ignorable + " " + data.BDefects.Significant + "\n";
            val += " bScr: " + data.BScratches.Critical + " " + data.BScratches.Ignorable + " " + data.BScratches.Significant + "\n";
            val += " dDef: " + data.DDefects.Critical + " " + data.DDefects.Ignorable + " " + data.DDefects.Significant + "\n";
            val += " dScr: " + data.DScratches.Critical + " " + data.DScratches.Ignorable + " " + data.DScratches.Significant + "\n";

            // Connector
            val += " Multi " + (data.MultiMode ? '1' : '0') + "\n";

            // Fiberscope type and state
            // 5 should be ANRITSU
            val += " Scope " + (data.Scope == FiberscopeData.FiberscopeType.Ligtel ? 1 :
                                data.Scope == FiberscopeData.FiberscopeType.LigtelChn200 ? 1 :
                                data.Scope == FiberscopeData.FiberscopeType.OdmVis400D ? 2 :
                                data.Scope == FiberscopeData.FiberscopeType.LigtelChnJdsu ? 3 :
                                data.Scope == FiberscopeData.FiberscopeType.UvcJdsu ? 4 :
                                data.Scope == FiberscopeData.FiberscopeType.Anritsu ? 5 : 0) + "\n";
            // The isRect value lands at token 29 and the Concl value at 31, matching the positions
            // the parser reads for version 1 and above.
            val += " isRect " + (data.RectMode ? '1' : '0') + "\n";

            // Result
            val += " Concl " + (data.Conclusion == FiberscopeData.AnalyserConclusion.Pass ? 1 :
                                data.Conclusion == FiberscopeData.AnalyserConclusion.Fail ? 2 :
                                data.Conclusion == FiberscopeData.AnalyserConclusion.No_Centre ? 3 :
                                data.Conclusion == FiberscopeData.AnalyserConclusion.No_Focus ? 4 :
                                data.Conclusion == FiberscopeData.AnalyserConclusion.No_Fiber ? 5 :
                                data.Conclusion == FiberscopeData.AnalyserConclusion.Shake ? 6 : 0) + "\n";
            // Technical result (table validity)
            val += " TableIsValid " + (data.AllowAnalysis ? '1' : '0') + "\n";

            // analysis param id
            val += " AnalysisParam " + (data.Analysis != null ? (uint)data.Analysis.Index : (uint)data.AnalysisParamIndex) + "\n";

            // The text ends with a newline after the parameter index. The parser still reads that
            // last token, because int.Parse accepts trailing white space.
            return val;
        }
        #endregion
    }
}
