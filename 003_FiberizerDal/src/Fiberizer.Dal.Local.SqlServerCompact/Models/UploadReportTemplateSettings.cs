/*
 * Holds only the upload mode used when uploading a report template.
 */
using FiberizerShared;

namespace Fiberizer.Dal.Models
{
    public class UploadReportTemplateSettings
    {
        public UploadFileMode Mode;
    }
}
