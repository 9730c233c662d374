/*
 * Lets a report id be checked as an extension call, handing it to
 * DefaultReportTemplate.IsDefaultReportId.
 */
using System;
using FiberizerWeb.Site.DataAccessLayer.Entities;

namespace FiberizerShared.Extensions
{
    public static class GuidExtensions
    {
        public static bool IsDefaultReportId(this Guid reportId)
        {
            return DefaultReportTemplate.IsDefaultReportId(reportId);
        }
    }
}
