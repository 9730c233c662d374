/*
 * Turns an ApiOpticalTester result into report input: device and job identifiers are copied as
 * they are, and each sweep table is rebuilt with its rows. Every row gets a pass flag from
 * comparing its loss with the table's budget, and the overall Status is derived from all those
 * flags once every table is built.
 */
using FiberizerApi.Shared.Models.OpticalTester;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FiberizerReport
{
    public class SweepTableRow
    {
        public string ChannelName { get; set; }
        public double WavelengthNm { get; set; }
        public double FrequencyThz { get; set; }
        public double LossDb { get; set; }
        public double ReferenceDbm { get; set; }
        /// <summary>
        /// Null when the source row had no budget of its own, and such a row counts as not passing
        /// in Status.
        /// </summary>
        public bool? IsPass { get; set; }
    }

    public class SweepTable
    {
        public string SweepTableName { get; set; }
        public int SweepTableIndex { get; set; }
        public string DateTime { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// Taken from the first row only, so the whole table is judged against that one budget;
        /// null when the table has no rows.
        /// </summary>
        public double? BudgetDb { get; set; }

        public List<SweepTableRow> Rows { get; set; }
    }

    public class ReportOltsInput3 : IReportInput
    {
        public string CableId { get; }
        public string CalibrationDate { get; }
        public string DeviceId { get; }
        public string DeviceModel { get; }
        public string DeviceSerialNumber { get; }
        public string FiberId { get; }
        public string JobId { get; }
        public string Technician { get; }
        public List<SweepTable> SweepTables { get; }
        public string Status { get; }

        public ReportOltsInput3(ApiOpticalTester opticalTester)
        {
            CableId = opticalTester.CableId;
            CalibrationDate = opticalTester.CalibrationDate;
            DeviceId = opticalTester.DeviceId;
            DeviceModel = opticalTester.DeviceModel;
            DeviceSerialNumber = opticalTester.DeviceSerialNumber;
            FiberId = opticalTester.FiberId;
            JobId = opticalTester.JobId;
            Technician = opticalTester.Technician;

            SweepTables = new List<SweepTable>(opticalTester.SweepTables.Count);

            foreach (var ost in opticalTester.SweepTables)
            {
                var sweepTable = new SweepTable()
                {
                    SweepTableName = ost.SweepTableName,
                    SweepTableIndex = ost.SweepTableIndex,
                    DateTime = ost.DateTime,
                    Note = ost.Note,
                    BudgetDb = ost.Rows?.FirstOrDefault()?.BudgetDb,
                    Rows = new List<SweepTableRow>(ost.Rows?.Count ?? 0),
                };

                // Null Rows are treated as empty, which leaves a table with no rows.
                foreach (var ostRow in ost.Rows ?? new List<ApiOpticalTesterSweepTableRow>())
                {
                    // With a table budget of 3.0 dB, a row losing 2.5 dB passes and one losing 3.2
                    // dB fails; the row's own BudgetDb only decides whether a flag is set at all.
                    var row = new SweepTableRow()
                    {
                        ChannelName = ostRow.ChannelName,
                        WavelengthNm = ostRow.WavelengthNm,
                        FrequencyThz = ostRow.FrequencyThz,
                        LossDb = ostRow.LossDb,
                        ReferenceDbm = ostRow.ReferenceDbm,
                        IsPass = ostRow.BudgetDb != null ? (bool?)(ostRow.LossDb <= sweepTable.BudgetDb) : null,
                    };

                    sweepTable.Rows.Add(row);
                }

                SweepTables.Add(sweepTable);
            }

            // PASS only if every row of every table passed, so any row with a null flag gives
            // FAIL, while no rows at all gives PASS because All is true on an empty sequence.
            Status = 
                SweepTables.SelectMany(st => st.Rows).All(r => r.IsPass == true) ?
                "PASS" : "FAIL";
        }

    }
}
