/*
 * Turns an optical tester table from the API into report form. It parses the ISO 8601 date, splits
 * the note into PON name, mode and comment, and wraps each source row in a ReportOpticalTesterData
 * with one shared default threshold and the optional checker. The note must be parsed before the
 * threshold is chosen, because the threshold is looked up from the PonMode that parsing sets.
 */
namespace FiberizerReport
{
    using FiberizerApi.Shared.Models.OpticalTester;
    using Brasazo.SorExaminer.EventsTable;
    using Fiberizer.Common;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class ReportOpticalTesterTable
    {
        /// <summary>
        /// Default thresholds per PON mode, matched ignoring case. GetDefaultThreshold uses
        /// SingleOrDefault, so each mode may appear only once here or the lookup throws.
        /// </summary>
        private static readonly Threshold[] Thresholds = new Threshold[]
        {
            new Threshold
            {
                PonMode = "burst",
                Default = -35
            },
            new Threshold
            {
                PonMode = "cw",
                Default = -40
            }
        };

        private class Threshold
        {
            public string PonMode { get; set; }

            public double Default { get; set; }
        }

        public ReportOpticalTesterTable(
            ApiOpticalTesterTable table,
            IOltsThresholdChecker thresholdChecker = null)
        {
            DateTime = table.DateTime.FromIso8601String();

            InitPonNameModeComment(table.Note);
            // For example, a note "PON1 (CW)" sets PonMode to "CW", which matches "cw" and gives
            // -40.
            double defaultThreshold = GetDefaultThreshold(PonMode);

            Rows = new List<ReportOpticalTesterData>();
            // When the source has no rows, Rows stays an empty list rather than null.
            if (table.Rows != null)
                foreach (var keyValue in table.Rows)
                {
                    Rows.Add(new ReportOpticalTesterData(keyValue.Key, defaultThreshold, keyValue.Value, thresholdChecker));
                }
        }

        private static double GetDefaultThreshold(string ponMode)
        {
            // With no mode, or a mode absent from Thresholds, the default is -75.
            if (String.IsNullOrEmpty(ponMode))
                return -75;

            Threshold threshold = Thresholds.SingleOrDefault(x => x.PonMode.Equals(ponMode, StringComparison.InvariantCultureIgnoreCase));
            return threshold != null ? threshold.Default : -75;
        }

        private void InitPonNameModeComment(string note)
        {
            if (String.IsNullOrEmpty(note))
                return;
            Note = note;
            // Splits on spaces and tabs and drops empty pieces. A note with a single word only
            // sets Note and leaves PonName, PonMode and Comment null.
            string[] noteParts = note.Split(new char[]{' ','\t'}, StringSplitOptions.RemoveEmptyEntries);
            if (2 <= noteParts.Length)
            {
                PonName = noteParts[0];
                // For example, the note "PON1 (burst) left end" gives PonName "PON1", PonMode
                // "burst" and Comment "PON1 left end", so the comment keeps the name but drops the
                // mode.
                PonMode = noteParts[1].Trim(new char[]{'(', ')'});

                //filename pattern: PonName (PonModeName) Comment
                List<string> remained = new List<string>(3) { noteParts[0] };
                for (int i = 2; i < noteParts.Length; i++)
                {
                    remained.Add(noteParts[i]);
                }
                Comment = String.Join(" ", remained);
            }
        }

        public string PonName { get; set; }
        public string PonMode { get; set; }
        public string Comment { get; set; }
        public string Note { get; set; }
        public DateTime? DateTime { get; set; }
        public List<ReportOpticalTesterData> Rows { get; set; }
    }
}
