/*
 * One sweep table of a report: its rows and note, plus the index and name the table carries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FiberizerApi.Shared.Models.OpticalTester
{
    public class ApiOpticalTesterSweepTable
    {
        public string DateTime { set; get; }
        public string Note { set; get; }
        public List<ApiOpticalTesterSweepTableRow> Rows { set; get; }
        public int SweepTableIndex { get; set; }

        public string SweepTableName { set; get; }
    }
}
