/*
 * Builds a report record for an optical loss test set result. The constructor copies the device
 * and fiber identifiers and wraps each API table in a ReportOpticalTesterTable that shares the
 * optional threshold checker. It then derives IsOneDirection and IsFail, and IsFail is false
 * unless the checker enables OLTS thresholds. AggregatedStatus is set separately, by
 * UpdateAggregatedStatus, against per-wavelength reference power limits.
 */
using System.Collections.Generic;
using System.Linq;
using FiberizerApi.Shared.Models.OpticalTester;
using Brasazo.SorExaminer.EventsTable;
using FiberizerReport.Interception;

namespace FiberizerReport
{
    public class ReportOltsInput : IReportInput
    {
        public bool ApplyPassFailThresholds { get; set; }
        public bool? IsFail { get; set; }
        public bool IsOneDirection { get; set; }

        public string FileName { get; set; }
        public string DeviceSerialNumber { get; set; }
        public string JobId { get; set; }
        public string CableId { get; set; }
        public string FiberId { get; set; }
        public string AggregatedStatus { get; private set; }

        [RespectDistanceUnit]
        public virtual double? Length { get; }
        public virtual string LengthUnit { get; set; }

        public double? LengthKm { get; set; }

        public List<ReportOpticalTesterTable> Tables { get; set; }
        public ReportOltsInput(string fileName, ApiOpticalTester opticalTester, IOltsThresholdChecker thresholdChecker = null)
        {
            FileName = fileName;
            DeviceSerialNumber = opticalTester.DeviceSerialNumber;
            JobId = opticalTester.JobId;
            CableId = opticalTester.CableId;
            FiberId = opticalTester.FiberId;
            LengthKm = opticalTester.LengthKm;

            Tables = new List<ReportOpticalTesterTable>();
            if (opticalTester.Tables != null)
                foreach (var apiTable in opticalTester.Tables)
                    Tables.Add(new ReportOpticalTesterTable(apiTable, thresholdChecker));

            // All returns true on empty sequences, so a result with no tables or no rows counts as
            // one-directional.
            IsOneDirection = Tables.All(x => x.Rows.All(r => r.IsOnlyAbDirection));

            ApplyPassFailThresholds = (thresholdChecker?.IsEnabledForOlts == true);

            // GetIsPass can return null, which leaves IsFail null when no verdict can be reached.
            IsFail = ApplyPassFailThresholds ? !GetIsPass() : false;
        }

        /// <summary>
        /// Walks the rows in order and returns false at once on any false loss or average verdict,
        /// or on a failed AB or BA ORL check. If no row fails, a null loss or average verdict on
        /// any row makes the result null instead of true. No rows gives true.
        /// </summary>
        private bool? GetIsPass()
        {
            bool isUndefined = false;
            foreach (var table in Tables)
            {
                foreach (var row in table.Rows)
                {
                    if (row.AbInsertionLossPass == null || row.BaInsertionLossPass == null || row.AveragePass == null)
                        isUndefined = true;

                    if (row.AbInsertionLossPass == false || row.BaInsertionLossPass == false || row.AveragePass == false)
                        return false;

                    if (row.AbOpticalReturnLossPass && row.BaOpticalReturnLossPass && row.AveragePass != false)
                        continue;

                    return false;
                }
            }

            return !isUndefined ? (bool?)true : null;
        }

        /// <summary>
        /// Sets FAIL as soon as a row whose wavelength has a threshold has an AB reference power at
        /// or below it, e.g. -12.0 against a -10.0 limit. Rows without a matching threshold or
        /// without a power value are ignored. Otherwise the status is PASS, including when there
        /// are no rows.
        /// </summary>
        public void UpdateAggregatedStatus(Dictionary<string, double> wavelengthThresholds)
        {
            foreach (var table in Tables)
            {
                foreach (var row in table.Rows)
                {
                    double threshold;
                    if (wavelengthThresholds.TryGetValue(row.Wavelength, out threshold))
                    {
                        if (row.AbReferencePower != null && row.AbReferencePower <= threshold)
                        {
                            AggregatedStatus = "FAIL";
                            return;
                        }
                    }
                }
            }

            AggregatedStatus = "PASS";
        }
    }
}
