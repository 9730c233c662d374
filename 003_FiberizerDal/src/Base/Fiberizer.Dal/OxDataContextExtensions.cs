/*
 * Extension methods that compose paging and default orderings onto Entity Framework queries. Each
 * sort returns its ordered query as IQueryable, so later operators such as FilesPaging append to
 * the same query.
 */
using System.Data.Entity;
using System.Linq;
using FiberizerApi.DAL.Entities.UserNetwork;
using FiberizerApi.DAL.Entities.UserNetwork2;
using FiberizerWeb.Site.DataAccessLayer.Entities;

namespace Fiberizer.Dal
{
	public static class OxDataContextExtensions
	{
		/// <summary>
		/// The lambda overloads of Skip and Take from System.Data.Entity send the counts as query
		/// parameters instead of constants, so one cached plan serves every page. Apply after a
		/// sort, since LINQ to Entities requires an ordered query for Skip.
		/// </summary>
		public static IQueryable<T> FilesPaging<T>(this IQueryable<T> files, int skipItems, int takeItems) where T : File
		{
			return files.Skip(() => skipItems).Take(() => takeItems);
		}

		/// <summary>
		/// Ties on the natural-sort name fall back to newest first, then to Id, so the order is
		/// deterministic and consecutive pages neither overlap nor skip rows.
		/// </summary>
		public static IQueryable<T> DefaultSortFiles<T>(this IQueryable<T> files) where T : File
		{
			return files
				.OrderBy(x => x.NameForNaturalSort)
				.ThenByDescending(x => x.LastModified)
				.ThenBy(x => x.Id);
		}

		public static IQueryable<Tag> DefaultSortTag(this IQueryable<Tag> tags)
		{
			return tags.OrderBy(x => x.NameForNaturalSort);
		}

		public static IQueryable<Filter> DefaultSortFilter(this IQueryable<Filter> filters)
		{
			return filters.OrderBy(x => x.Name);
		}

		public static IQueryable<DefaultReportTemplate> DefaultSortReport(this IQueryable<DefaultReportTemplate> reports)
		{
			return reports.OrderBy(x => x.Name);
		}

		public static IQueryable<ReportTemplate> DefaultSortReport(this IQueryable<ReportTemplate> reports)
		{
			return reports.OrderBy(x => x.Name);
		}

		public static IQueryable<RouteTag> DefaultSortRouteTag(this IQueryable<RouteTag> routeTags)
		{
			return routeTags.OrderBy(x => x.Name);
		}

		public static IQueryable<NetRoute> DefaultSortNetRoute(this IQueryable<NetRoute> netRoutes)
		{
			return netRoutes.OrderBy(x => x.Name);
		}

		/// <summary>
		/// Routes are ordered by their A-end name, then by B-end name.
		/// </summary>
		public static IQueryable<Route> DefaultSortRoute(this IQueryable<Route> netRoutes)
		{
			return netRoutes
				.OrderBy(x => x.NameA)
				.ThenBy(x => x.NameB);
		}

		public static IQueryable<OdfType> DefaultSortOdfType(this IQueryable<OdfType> odfTypes)
		{
			return odfTypes.OrderBy(x => x.Name);
		}

		public static IQueryable<FiberType> DefaultSortFiberTypes(this IQueryable<FiberType> fiberTypes)
		{
			return fiberTypes.OrderBy(x => x.Name);
		}

		public static IQueryable<Otdr> DefaultSortOtdr(this IQueryable<Otdr> otdrs)
		{
			return otdrs
				.OrderBy(x => x.MainframeId)
				.ThenBy(x => x.OpticalModuleSerialNumber);
		}

		public static IQueryable<Rtu> DefaultSortRtu(this IQueryable<Rtu> rtus)
		{
			return rtus
				.OrderBy(x => x.MainframeId)
				.ThenBy(x => x.OpticalModuleSerialNumber);
		}
	}
}
