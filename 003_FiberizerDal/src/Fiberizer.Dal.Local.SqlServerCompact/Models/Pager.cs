/*
 * Turns a one-based page and its size into rows to skip: page 3 of 20 skips 40.
 */
using FiberizerShared;

namespace Fiberizer.Dal.Models
{
    public class Pager
    {
        public int Skip { get; private set; }

        public int PageSize { get; private set; }

        public static Pager Create(GetFilesInfo info)
        {
            return new Pager { Skip = (info.Page - 1) * info.PageSize, PageSize = info.PageSize };
        }
    }
}
