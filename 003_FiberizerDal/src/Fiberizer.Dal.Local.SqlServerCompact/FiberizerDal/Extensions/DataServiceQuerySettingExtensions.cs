/*
 * Narrows and orders LINQ queries over file, tag, filter, report template and route tag entities
 * before they are run. WithFileQuerySettings first applies the file-type filter, then either
 * returns at once for count queries or orders the result, either by natural name sort or by a
 * caller-supplied sort string. A sort string that begins with a "Type" column is handled in
 * ApplyOrderBy, and the remaining text goes to OrderUsingSortExpression. WithExtension maps a file
 * extension to a single File subclass through a static lookup table.
 */
using Dapper;
using Fiberizer.Common;
using Fiberizer.Dal.Models;
using FiberizerApi.DAL.Entities;
using FiberizerApi.DAL.Entities.UserNetwork2;
using FiberizerApi.DAL.Models;
using FiberizerApi.DAL.Models.FileType;
using Brasazo.FiberizerModel;
using FiberizerShared;
using FiberizerShared.Filter;
using FiberizerWeb.Site.DataAccessLayer.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using File = FiberizerWeb.Site.DataAccessLayer.Entities.File;

namespace Fiberizer.Dal
{
    using FileType = FiberizerApi.DAL.Models.FileType.FileType;
    public static class DataServiceQuerySettingExtensions
    {
        /// <summary>
        /// Keys are lower-case extensions without a dot, which is the form WithExtension puts its
        /// input into before lookup. Each value narrows the query to one File subclass with OfType;
        /// "jpg", for example, selects FiberscopeFile.
        /// </summary>
        private static readonly Dictionary<string, Func<IQueryable<File>, IQueryable<File>>> FilterByExtension = new Dictionary<string, Func<IQueryable<File>, IQueryable<File>>>
        {
            { "sor", q => q.OfType<SorFile>() },
            { "pdf", q => q.OfType<PdfFile>() },
            { "xlsx", q => q.OfType<ExcelFile>() },
            { "bidir", q => q.OfType<BidirFile>() },
            { "compare", q => q.OfType<CompareManyFile>() },
            { "oxscheme", q => q.OfType<OxSchemeFile>() },
            { "cableinstance", q => q.OfType<CableInstanceFile>() },
            { "jpg", q => q.OfType<FiberscopeFile>() },
            { "oxlts", q => q.OfType<OpticalTesterFile>() },
            { "lmap", q => q.OfType<LinkMapFile>() }
        };

        public static IQueryable<T> WithFileQuerySettings<T>(this IQueryable<T> query, FileQuerySettings querySetttings, bool usedInCountQuery = false) where T : File
        {
            var query1 = (querySetttings?.TypeFilter != null && !querySetttings.TypeFilter.IsEmpty()) ? query.ApplyFileTypeFilter(querySetttings.TypeFilter) : query;

            // Count queries return before any ordering is added.
            if (usedInCountQuery) return query1;

            if (querySetttings == null || String.IsNullOrEmpty(querySetttings.OrderString))
            {
                // With no settings or an empty order string, files are sorted ascending by their
                // natural-sort name.
                return query1.OrderBy(x => x.NameForNaturalSort);
            }
            return ApplyOrderBy(query1, querySetttings);
        }

        private static IQueryable<T> ApplyOrderBy<T>(IQueryable<T> query, FileQuerySettings querySetttings) where T : File
        {
            var retQuery1 = query;
            var orderString = querySetttings.OrderString;
            // Only the first comma-separated entry is checked for a type sort; for "Type
            // DESC,Name" it is "Type DESC".
            var splitColumns = querySetttings.OrderString.Split(',');
            var firstField = splitColumns[0];
            if (firstField.StartsWith("Type", comparisonType: StringComparison.OrdinalIgnoreCase))
            {
                if (typeof(T) == typeof(File))
                {
                    // Gives each subclass a fixed rank so that a mixed File query can be sorted by
                    // type; a file matching none of the listed subclasses gets rank 10.
                    Expression<Func<T, int>> typeExpression = f => f is BidirFile ? 0 :
                        (f is CableInstanceFile ? 1 :
                        (f is CompareManyFile ? 2 :
                        (f is ExcelFile ? 3 :
                        (f is FiberscopeFile ? 4 :
                        (f is LinkMapFile ? 5 :
                        (f is OpticalTesterFile ? 6 :
                        (f is OxSchemeFile ? 7 :
                        (f is PdfFile ? 8 :
                        (f is SorFile ? 9 : 10)))))))));
                    // The direction comes from the first entry alone, so "Type DESC,Name" sorts
                    // ranks from 10 down to 0.
                    retQuery1 = firstField.EndsWith("DESC", comparisonType: StringComparison.OrdinalIgnoreCase) ?
                        query.OrderByDescending(typeExpression) :
                        query.OrderBy(typeExpression);
                }
                else
                {
                    // A query of one subclass has a single type, so the type entry is dropped:
                    // "Type,Name" becomes "Name".
                    orderString = string.Join(",", splitColumns.Skip(1));
                }
            }
            // Every occurrence of "Name" is rewritten, so "Name DESC" becomes "NameForNaturalSort
            // DESC".
            return retQuery1.OrderUsingSortExpression(orderString.Replace("Name", "NameForNaturalSort"));
        }

        public static IQueryable<Tag> WithOrderBy(this IQueryable<Tag> query, string orderString)
        {
            // Of the WithOrderBy overloads, only this tag overload rewrites "Name" to the
            // natural-sort column; the others pass the string on unchanged.
            return orderString.IsNullOrEmpty() ? query.DefaultSortTag() : query.OrderUsingSortExpression(orderString.Replace("Name", "NameForNaturalSort"));
        }

        public static IQueryable<Filter> WithOrderBy(this IQueryable<Filter> query, string orderString)
        {
            return orderString.IsNullOrEmpty() ? query.DefaultSortFilter() : query.OrderUsingSortExpression(orderString);
        }

        public static IQueryable<DefaultReportTemplate> WithOrderBy(this IQueryable<DefaultReportTemplate> query, string orderString)
        {
            return orderString.IsNullOrEmpty() ? query.DefaultSortReport() : query.OrderUsingSortExpression(orderString);
        }

        public static IQueryable<ReportTemplate> WithOrderBy(this IQueryable<ReportTemplate> query, string orderString)
        {
            return orderString.IsNullOrEmpty() ? query.DefaultSortReport() : query.OrderUsingSortExpression(orderString);
        }

        public static IQueryable<RouteTag> WithOrderBy(this IQueryable<RouteTag> query, string orderString)
        {
            return orderString.IsNullOrEmpty() ? query.DefaultSortRouteTag() : query.OrderUsingSortExpression(orderString);
        }

        public static IQueryable<T> ApplyFileTypeFilter<T>(this IQueryable<T> query, FileTypeFilter filter) where T : File
        {
            if (filter == null || filter.IsEmpty()) return query;

            // A SorFile query holds only SOR files, so the predicate is a constant: every row
            // passes if the filter includes Sor, and none passes otherwise.
            if (typeof(T) == typeof(SorFile))
            {
                var includeSor = filter[FileType.Sor];
                return query.Where(x => includeSor);
            }

            // Starts from false and ORs in one type test for each selected file type, so a row
            // passes only if it matches at least one selected type. A type that has no case here
            // adds nothing.
            Expression<Func<T, bool>> predicateExpression = x => false;
            foreach (var ft in filter.SetFileTypes)
            {
                switch (ft)
                {
                    case FileType.Sor: predicateExpression = predicateExpression.Or(x => x is SorFile); break;
                    case FileType.Pdf: predicateExpression = predicateExpression.Or(x => x is PdfFile); break;
                    case FileType.Excel: predicateExpression = predicateExpression.Or(x => x is ExcelFile); break;
                    case FileType.OxScheme: predicateExpression = predicateExpression.Or(x => x is OxSchemeFile); break;
                    case FileType.Bidir: predicateExpression = predicateExpression.Or(x => x is BidirFile); break;
                    case FileType.Compare: predicateExpression = predicateExpression.Or(x => x is CompareManyFile); break;
                    case FileType.CableInstance: predicateExpression = predicateExpression.Or(x => x is CableInstanceFile); break;
                    case FileType.Fiberscope: predicateExpression = predicateExpression.Or(x => x is FiberscopeFile); break;
                    case FileType.OpticalTester: predicateExpression = predicateExpression.Or(x => x is OpticalTesterFile); break;
                    case FileType.LinkMap: predicateExpression = predicateExpression.Or(x => x is LinkMapFile); break;
                }
            }
            return query.Where(predicateExpression);
        }

        public static IQueryable<File> WithExtension(this IQueryable<File> query, string extension)
        {
            // Strips leading and trailing dots and lower-cases the input, so ".SOR" becomes "sor";
            // AdjustAlternateExt then maps the key before the lookup.
            var key = extension.Trim('.').ToLowerInvariant();
            key = FileTypeStrExtension.AdjustAlternateExt(key);
            if (!FilterByExtension.ContainsKey(key))
            {
                // An unknown extension throws rather than returning the query unfiltered.
                throw new NotSupportedException($"Files filtering by '{key}' extension is not supported");
            }
            return FilterByExtension[key](query);
        }
    }
}
