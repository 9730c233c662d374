/*
 * Holds a file name and a link map for a report. VScoutImages stays unset until ComposeImage runs;
 * that call passes the stored link map to the given ImageComposer and keeps the images it returns.
 */
using FiberizerApi.Shared.Models.LinkMap;
using FiberizerReport.VScout;
using System.Collections.Generic;

namespace FiberizerReport
{
    public class ReportVScoutInput : IReportInput
    {
        private readonly ApiLinkMap _apiLinkMap;

        public string FileName { get; set; }

        public List<VScoutImage> VScoutImages { get; set; }

        public ReportVScoutInput(string fileName, ApiLinkMap apiLinkMap)
        {
            FileName = fileName;
            _apiLinkMap = apiLinkMap;
        }

        public void ComposeImage(ImageComposer imageComposer)
        {
            VScoutImages = imageComposer.ComposeImage(_apiLinkMap);
        }
    }
}
