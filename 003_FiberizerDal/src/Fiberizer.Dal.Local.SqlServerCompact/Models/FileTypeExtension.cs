/*
 * Maps file entity classes to FileType values and builds a FileTypeFilter from a set of types. The
 * static constructor fills a dictionary keyed by exact runtime type. ToFileType looks types up in
 * that dictionary, and FullName uses the result to append a type string to the name.
 */
using Fiberizer.Dal.Models;
using FiberizerApi.DAL.Models.FileType;
using FiberizerWeb.Site.DataAccessLayer.Entities;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Fiberizer.Common;

namespace Fiberizer.Dal.Models
{
    public static class FileTypeExtension
    {
        private static readonly Dictionary<Type, FileType> TypeFileTypeMap;

        static FileTypeExtension()
        {
            TypeFileTypeMap = new Dictionary<Type, FileType>
            {
                { typeof(SorFile), FileType.Sor },
                { typeof(PdfFile), FileType.Pdf },
                { typeof(ExcelFile), FileType.Excel },
                { typeof(BidirFile), FileType.Bidir },
                { typeof(CompareManyFile), FileType.CompareMany },
                { typeof(OxSchemeFile), FileType.OxScheme },
                { typeof(CableInstanceFile), FileType.CableInstance },
                { typeof(FiberscopeFile), FileType.Fiberscope },
                { typeof(OpticalTesterFile), FileType.OpticalTester },
                { typeof(LinkMapFile), FileType.LinkMap },
            };
        }

        /// <summary>
        /// Null or empty input yields null rather than an empty filter. Otherwise each listed type
        /// is set to true through the filter's indexer, so duplicates have no extra effect.
        /// </summary>
        public static FileTypeFilter ToFileTypeFilter(this IEnumerable<FileType> types)
        {
            if (types == null || !types.Any())
            {
                return null;
            }

            var result = new FileTypeFilter();
            foreach (var type in types)
            {
                result[type] = true;
            }
            return result;
        }

        public static FileType ToFileType(this File file)
        {
            // The lookup uses the exact runtime type, so any class missing from the map, including
            // a subclass of a mapped class, throws ArgumentException naming that type.
            if (TypeFileTypeMap.TryGetValue(file.GetType(), out var type))
            {
                return type;
            }
            throw new ArgumentException($"{file.GetType()}");
        }

        public static string FullName(this File file)
        {
            // Joins the name, a dot and ToTypeString of the mapped type, and throws for unmapped
            // classes just as ToFileType does.
            return $"{file.Name}.{file.ToFileType().ToTypeString()}";
        }

    }
}
