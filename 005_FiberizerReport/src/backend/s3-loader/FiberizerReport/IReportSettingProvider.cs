/*
 * Reads a report template's dynamic settings from the template's bytes.
 */
using FiberizerShared.ReportGenerator;

namespace FiberizerShared.Abstract
{
    public interface IReportSettingProvider
    {
        ReportSettings Get(byte[] template);
    }
}
