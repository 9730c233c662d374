/*
 * Declares report-template access. Default templates are read without a CurrentProject, while
 * project templates, uploads, patches and generation take one.
 */
using System;
using System.Collections.Generic;
using FiberizerShared;
using FiberizerWeb.Site.DataAccessLayer.Entities;
using Fiberizer.Dal.Models;

namespace Fiberizer.Dal
{
    public interface IReportRepository
    {
        List<DefaultReportTemplate> GetDefaultReports(string orderString = null);
        List<ReportTemplate> GetReports(CurrentProject acc, string orderString = null);
        DefaultReportTemplate GetDefaultReport(Guid reportId);
        ReportTemplate GetReport(CurrentProject acc, Guid reportId);
        void RemoveReports(CurrentProject acc, List<Guid> reportIds);
        DefaultReportTemplate GetDefaultReportWithBody(Guid reportId);
        ReportTemplate GetReportWithBody(CurrentProject acc, Guid reportId);
        /// <summary>
        /// uploadSettings defaults to null when omitted.
        /// </summary>
        ReportTemplate UploadReport(
            CurrentProject acc, 
            UploadFileModel uploadFileModel, 
            UploadReportTemplateSettings uploadSettings = null);

        ReportTemplate PatchReport(CurrentProject acc, Guid reportId, PatchReport patch);

        /// <summary>
        /// Takes the same GenerateReport as BuildReport below. This call returns a File, while
        /// BuildReport returns raw bytes.
        /// </summary>
        File CreateReport(CurrentProject acc, GenerateReport generateReport);
        byte[] BuildReport(CurrentProject acc, GenerateReport generateReport);
        /// <summary>
        /// Takes the new body as zipped bytes.
        /// </summary>
        void UpdateReportBody(CurrentProject acc, Guid reportId, byte[] zippedBody);
    }
}
