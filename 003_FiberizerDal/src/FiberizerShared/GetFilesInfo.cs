using System.Threading;

namespace FiberizerShared
{
    /// <summary>
    /// Which page of a file listing to get (pages count from 1).
    /// </summary>
    public class GetFilesInfo
    {
        public GetFilesInfo(int page, int pageSize, CancellationToken ct = default(CancellationToken))
        {
            Page = page;
            PageSize = pageSize;
            Ct = ct;
        }

        public int Page { get; }

        public int PageSize { get; }

        public CancellationToken Ct { get; }
    }
}
