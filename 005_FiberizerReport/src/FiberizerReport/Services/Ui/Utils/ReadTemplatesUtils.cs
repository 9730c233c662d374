/*
 * Reads four layout integers from a report settings dictionary into a ParamsCompose, with
 * "ImageMaxHeightAfterHeader" as the first argument. Every key must be present, or the indexer
 * throws KeyNotFoundException, and each value must be convertible by Convert.ToInt32.
 */
using System;
using System.Collections.Generic;
using FiberizerReport.VScout;

namespace FiberizerReport.Utils
{
    public class ReadTemplatesUtils
    {
        public static ParamsCompose GetParamsFromReportSettings(Dictionary<string, object> reportSettings)
        {
            var maxHDetailsSection1 = Convert.ToInt32(reportSettings["ImageMaxHeightAfterHeader"]);
            var imageMaxHeight = Convert.ToInt32(reportSettings["ImageMaxHeight"]);
            var imageWidth = Convert.ToInt32(reportSettings["ImageWidth"]);
            var heightEmptyRow = Convert.ToInt32(reportSettings["HeightEmptyRow"]);
            var composeParams = new ParamsCompose(maxHDetailsSection1, imageMaxHeight, imageWidth, heightEmptyRow);
            return composeParams;
        }
    }
}
