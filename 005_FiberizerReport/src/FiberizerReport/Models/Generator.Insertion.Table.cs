/*
 * Converts an API optical tester table into a report model. The constructor parses the table's
 * date and splits its note into a PON name, mode and comment. It then picks a default threshold
 * from that mode and passes it, with the optional checker, to one report row per table row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brasazo.SorExaminer.EventsTable;
using FiberizerApi.Shared.Models.OpticalTester;
using Fiberizer.Common;

namespace FiberizerReport
{
    public class ReportOpticalTesterTable2
    {
        /// <summary>
        /// Modes must stay distinct, because the lookup uses SingleOrDefault, which throws when two
        /// entries match.
        /// </summary>
        private static readonly Threshold[] Thresholds =
        {
            new Threshold { PonMode = "burst", Default = -35 },
            new Threshold { PonMode = "cw", Default = -40 }
        };

        public ReportOpticalTesterTable2(ApiOpticalTesterTable table,
            IOltsThresholdChecker thresholdChecker = null)
        {
            DateTime = table.DateTime.FromIso8601String();
            // This must run before the threshold lookup, which reads the PonMode it sets. A note
            // with fewer than two tokens leaves PonMode null, which gives -75.
            InitPonNameModeComment(table.Note);
            var defaultThreshold = GetDefaultThreshold(PonMode);

            Rows = new List<ReportOpticalTesterData2>();
            // A null Rows collection yields an empty list rather than null.
            if (table.Rows != null)
            {
                foreach (var kvp in table.Rows)
                {
                    Rows.Add(new ReportOpticalTesterData2(kvp.Key, defaultThreshold, kvp.Value, thresholdChecker));
                }
            }
        }

        private static double GetDefaultThreshold(string ponMode)
        {
            if (string.IsNullOrEmpty(ponMode))
                return -75;

            // The match ignores case, so "CW" gives -40. An unknown mode falls back to -75, like
            // an empty one.
            return Thresholds.SingleOrDefault(x => x.PonMode.Equals(ponMode, StringComparison.InvariantCultureIgnoreCase))
                ?.Default ?? -75;
        }

        private void InitPonNameModeComment(string note)
        {
            if (string.IsNullOrEmpty(note))
            {
                return;
            }

            Note = note;
            var nameModeCommentTokens = note.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // For example, "PON1 (burst) north feed" gives PonName "PON1", PonMode "burst" and
            // Comment "PON1 north feed". The comment repeats the name and drops the mode token.
            if (2 <= nameModeCommentTokens.Length)
            {
                PonName = nameModeCommentTokens[0];
                PonMode = nameModeCommentTokens[1].Trim('(', ')');
                var comment = new List<string>(3) { nameModeCommentTokens[0] };
                for (int i = 2; i < nameModeCommentTokens.Length; i++)
                {
                    comment.Add(nameModeCommentTokens[i]);
                }
                Comment = string.Join(" ", comment);
            }
        }

        public int Index { get; set; }
        public string PonName { get; set; }
        public string PonMode { get; set; }
        public string Comment { get; set; }
        public string Note { get; set; }
        public DateTime? DateTime { get; set; }
        public List<ReportOpticalTesterData2> Rows { get; set; }

        private class Threshold
        {
            public string PonMode { get; set; }
            public double Default { get; set; }
        }
    }
}
