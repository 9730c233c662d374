/*
 * Carries one file search result whose kind is encoded as a set of boolean flags. ToFileType
 * collapses those flags into a single FileType value.
 */
using FiberizerApi.DAL.Models.FileType;
using System;

namespace Fiberizer.Dal.Entities
{
    public class FileSearch
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public Guid? ParentId { get; set; }
        public bool IsSor { get; set; }
        public bool IsPdf { get; set; }
        public bool IsExcel { get; set; }
        public bool IsOxScheme { get; set; }
        public bool IsBidir { get; set; }
        public bool IsCompare { get; set; }
        public bool IsCableInstance { get; set; }
        public bool isFiberscope { get; set; }
        public bool isOpticalTester { get; set; }
        public bool isLinkMap { get; set; }

        /// <summary>
        /// Flags are tested in a fixed order and the first true one wins, so a row with both IsSor
        /// and IsPdf set maps to Sor. If no flag is set, ArgumentException is thrown.
        /// </summary>
        public FileType ToFileType()
        {
            if (IsSor)
            {
                return FileType.Sor;
            }
            if (IsPdf)
            {
                return FileType.Pdf;
            }
            if (IsExcel)
            {
                return FileType.Excel;
            }
            if (IsOxScheme)
            {
                return FileType.OxScheme;
            }
            if (IsBidir)
            {
                return FileType.Bidir;
            }
            if (IsCompare)
            {
                return FileType.CompareMany;
            }
            if (IsCableInstance)
            {
                return FileType.CableInstance;
            }
            if (isFiberscope)
            {
                return FileType.Fiberscope;
            }
            if (isOpticalTester)
            {
                return FileType.OpticalTester;
            }
            if (isLinkMap)
            {
                return FileType.LinkMap;
            }
            throw new ArgumentException("FileSearch ToFileType()");
        }
    }
}
