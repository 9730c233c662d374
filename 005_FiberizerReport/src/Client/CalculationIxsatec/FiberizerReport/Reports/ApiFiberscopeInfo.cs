using Fiberizer.Common.Fiberscope;

namespace FiberizerApi.Shared
{
    // The fiberscope picture's data as a report shows it (the Info of a ReportFiberscopeInput).
    public class ApiFiberscopeInfo
    {
        public ApiFiberscopeInfo(FiberscopeData fiberscopeData)
        {
        }
    }
}
