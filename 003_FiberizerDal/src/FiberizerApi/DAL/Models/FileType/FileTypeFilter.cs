/*
 * Keeps the set of file types a listing is limited to. It is filled from the constructor's
 * arguments and changed one type at a time through the indexer; SetFileTypes lists the set in enum
 * order.
 */
using System.Collections.Generic;
using System.Linq;

namespace FiberizerApi.DAL.Models.FileType
{
    /// <summary>
    /// The file types a listing is limited to; an empty filter lets every type through.
    /// </summary>
    public class FileTypeFilter
    {
        private readonly HashSet<FileType> _types = new HashSet<FileType>();

        public FileTypeFilter(params FileType[] types)
        {
            // Duplicates collapse, so FileType.TtPdf and FileType.Pdf count once because they
            // share one value.
            _types.UnionWith(types);
        }

        public bool this[FileType type]
        {
            get => _types.Contains(type);
            set
            {
                if (value)
                    _types.Add(type);
                else
                    _types.Remove(type);
            }
        }

        public IEnumerable<FileType> SetFileTypes => _types.OrderBy(x => x);

        public bool IsEmpty()
        {
            return _types.Count == 0;
        }

        public static FileTypeFilter CreateReportFilter()
        {
            return new FileTypeFilter(FileType.Pdf, FileType.Excel);
        }
    }
}
