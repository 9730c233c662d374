/*
 * Builds the two-direction variant of the OLTS report record. Tables are wrapped in
 * ReportOpticalTesterTable2 objects and numbered in source order. Hide flags are then set on every
 * row for column groups that hold no data anywhere in the result: the AB group, the BA group and
 * the ORL group. BidirLossPass and IsOneDirection are derived afterwards, and no overall pass/fail
 * verdict is computed here.
 */
using FiberizerApi.Shared.Models.OpticalTester;
using Brasazo.SorExaminer.EventsTable;
using System.Collections.Generic;
using System.Linq;
using FiberizerReport.Interception;

namespace FiberizerReport
{
    public class ReportOltsInput2 : IReportInput
    {
        public bool ApplyPassFailThresholds { get; set; }
        public bool IsOneDirection { get; set; }

        public string FileName { get; set; }
        public string DeviceSerialNumber { get; set; }
        public string JobId { get; set; }
        public string CableId { get; set; }
        public string FiberId { get; set; }
        public string AggregatedStatus { get; set; }

        [RespectDistanceUnit]
        public virtual double? Length { get; }
        public virtual string LengthUnit { get; set; }

        public double? LengthKm { get; set; }

        public List<ReportOpticalTesterTable2> Tables { get; set; }
        public ReportOltsInput2(string fileName, ApiOpticalTester opticalTester, IOltsThresholdChecker thresholdChecker = null)
        {
            FileName = fileName;
            DeviceSerialNumber = opticalTester.DeviceSerialNumber;
            JobId = opticalTester.JobId;
            CableId = opticalTester.CableId;
            FiberId = opticalTester.FiberId;
            LengthKm = opticalTester.LengthKm;

            Tables = new List<ReportOpticalTesterTable2>();
            if (opticalTester.Tables != null)
            {
                int index = 0;
                foreach (var apiTable in opticalTester.Tables)
                    Tables.Add(new ReportOpticalTesterTable2(apiTable, thresholdChecker) { Index = ++index });

                // Hiding is all-or-nothing: the AB columns disappear from every row only if no row
                // in any table has an AB power, loss or ORL value.
                if (Tables.All(t => t.Rows.TrueForAll(r => r.AbPower == null && r.AbLoss == null && r.AbOrl == null)))
                {
                    Tables.ForEach(t => t.Rows.ForEach(r =>
                    {
                        r.AbPowerHide = true;
                        r.AbReferenceHide = true;
                        r.AbLossHide = true;
                        r.AbOrlHide = true;
                    }));
                }

                if (Tables.All(t => t.Rows.TrueForAll(r => r.BaPower == null && r.BaLoss == null && r.BaOrl == null)))
                {
                    Tables.ForEach(t => t.Rows.ForEach(r =>
                    {
                        r.BaPowerHide = true;
                        r.BaReferenceHide = true;
                        r.BaLossHide = true;
                        r.BaOrlHide = true;
                    }));
                }

                // The ORL columns and the ORL threshold are hidden when no row has ORL in either
                // direction, even if other AB or BA values exist.
                if (Tables.All(t => t.Rows.TrueForAll(r => r.AbOrl == null && r.BaOrl == null)))
                {
                    Tables.ForEach(t => t.Rows.ForEach(r =>
                    {
                        r.AbOrlHide = true;
                        r.BaOrlHide = true;
                        r.OrlThresholdHide = true;
                    }));
                }
            }

            // All returns true on an empty list, so a result without tables counts as passing
            // bidirectional loss.
            BidirLossPass = Tables?.All(t => t.Rows.All(r => r.BidirLossPass)) ?? false;

            IsOneDirection = Tables.All(x => x.Rows.All(r=> r.IsOnlyAbDirection));
            ApplyPassFailThresholds = (thresholdChecker?.IsEnabledForOlts == true);
        }

        public bool BidirLossPass { get; set; }
    }
}
