/*
 * Builds Entity Framework queries over OxDataContext, and most of them are limited to the current
 * project's AccountId. Most methods return a deferred IQueryable that callers can still filter,
 * page or count before it runs. Entity queries end in a DefaultSort* helper from
 * OxDataContextExtensions or in WithOrderBy. File queries end in WithFileQuerySettings, which
 * receives the caller's settings and the usedInCountQuery flag. The three *WithBody methods and
 * GetExistingFileNamesInCollectionForFiles run their queries at once. The search methods also load
 * the chosen collection at once, to scope the search by its path.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Fiberizer.Dal.Entities;
using Fiberizer.Dal.Models;
using FiberizerApi.DAL.Entities.UserNetwork;
using FiberizerApi.DAL.Entities.UserNetwork2;
using FiberizerApi.DAL.Models.FileType;
using FiberizerShared.Filter;
using FiberizerWeb.Site.DataAccessLayer.Context;
using FiberizerWeb.Site.DataAccessLayer.Entities;

namespace Fiberizer.Dal
{
	public static class DataServiceQueryExtensions
	{
		#region OdfType

		/// <summary>
		/// The acc argument is not used, so ODF types are not limited to an account; they are only
		/// given the default sort.
		/// </summary>
		public static IQueryable<OdfType> GetOdfTypesQuery(this OxDataContext ctx, CurrentProject acc)
		{
			var entities = OxDataContextExtensions.DefaultSortOdfType(ctx.OdfTypes);

			return entities;
		}

		#endregion

		#region FiberType

		public static IQueryable<FiberType> GetFiberTypesQuery(this OxDataContext ctx, CurrentProject acc)
		{
			// FiberParams is included so each fiber type arrives with its parameters loaded,
			// without a separate lazy load per row.
			var entities = OxDataContextExtensions.DefaultSortFiberTypes(ctx.FiberTypes.Where(x => x.AccountId == acc.AccountId).Include(x => x.FiberParams));

			return entities;
		}

		#endregion

		#region NetRoute

		public static IQueryable<NetRoute> GetNetRoutesQuery(this OxDataContext ctx, CurrentProject acc)
		{
			var entities = OxDataContextExtensions.DefaultSortNetRoute(ctx.NetRoutes.Where(x => x.AccountId == acc.AccountId));

			return entities;
		}

		#endregion

		#region Route

		/// <summary>
		/// Each Include is optional, so plain listings avoid joining Tags or Connections; sorting
		/// comes last and is applied to whichever query shape was built.
		/// </summary>
		public static IQueryable<Route> GetRoutesQuery(this OxDataContext ctx, CurrentProject acc, bool includeCollections = false, bool includeRtuConnections = false)
		{
			var entities = ctx.Routes.Where(x => x.AccountId == acc.AccountId);

			if(includeCollections)
				entities = entities.Include(x => x.Tags);

			if(includeRtuConnections)
				entities = entities.Include(x => x.Connections);

			return OxDataContextExtensions.DefaultSortRoute(entities);
		}

		#endregion

		#region Otdr

		public static IQueryable<Otdr> GetOtdrsQuery(this OxDataContext ctx, CurrentProject acc)
		{
			var entities = OxDataContextExtensions.DefaultSortOtdr(ctx.Otdrs.Where(x => x.AccountId == acc.AccountId));

			return entities;
		}

		#endregion

		#region Rtu

		public static IQueryable<Rtu> GetRtusQuery(this OxDataContext ctx, CurrentProject acc)
		{
			var entities = OxDataContextExtensions.DefaultSortRtu(ctx.Rtus.Where(x => x.AccountId == acc.AccountId));

			return entities;
		}

		#region Rtu+Connections

		/// <summary>
		/// Overload that loads related data on request. The includes are added before the account
		/// filter, which gives the same result as adding them after it; the default sort is applied
		/// last.
		/// </summary>
		public static IQueryable<Rtu> GetRtusQuery(this OxDataContext ctx, CurrentProject acc, bool includeConnections,
			bool includePorts)
		{
			var entities = ctx.Rtus.AsQueryable();

			if(includeConnections)
				entities = entities.Include(x => x.Connections);

			if(includePorts)
				entities = entities.Include(x => x.Ports);

			return entities.Where(x => x.AccountId == acc.AccountId).DefaultSortRtu();
		}

		#endregion

		#endregion

		#region RouteCollection / Tags

		/// <summary>
		/// Loads the chosen route tags together with their child tags, their routes and their
		/// parent's routes, so a deletion can work on the related rows without more queries. The
		/// Contains call on the id list becomes an IN condition in SQL, and ids that do not belong
		/// to the account simply match nothing.
		/// </summary>
		public static IQueryable<RouteTag> GetSelectedRouteCollectionsForDeletingQuery(this OxDataContext ctx, CurrentProject acc,
			IEnumerable<Guid> routeCollectionIds)
		{
			var entities = ctx.RouteTags.Where(x => x.AccountId == acc.AccountId).Where(x => routeCollectionIds.Contains(x.Id)).Include(x => x.ParentTag.Routes).Include(x => x.Tags).Include(x => x.Routes)
				.DefaultSortRouteTag();

			return entities;
		}

		public static IQueryable<Route> GetSelectedRoutesQuery(this OxDataContext ctx, CurrentProject acc,
			IEnumerable<Guid> routeids)
		{
			// Rows are found by id within the account and then given the default route sort; the
			// order of routeids plays no part in the result.
			var entities = OxDataContextExtensions.DefaultSortRoute(ctx.Routes.Where(x => x.AccountId == acc.AccountId).Where(x => routeids.Contains(x.Id)));

			return entities;
		}

		#endregion

		public static IQueryable<NetRoute> GetSelectedNetRoutesQuery(this OxDataContext ctx, CurrentProject acc,
			IEnumerable<Guid> netRouteIds)
		{
			var entities = OxDataContextExtensions.DefaultSortNetRoute(ctx.NetRoutes.Where(x => x.AccountId == acc.AccountId).Where(x => netRouteIds.Contains(x.Id)));

			return entities;
		}

		public static IQueryable<Otdr> GetSelectedOtdrsQuery(this OxDataContext ctx, CurrentProject acc,
			IEnumerable<Guid> otdrIds)
		{
			var entities = OxDataContextExtensions.DefaultSortOtdr(ctx.Otdrs.Where(x => x.AccountId == acc.AccountId).Where(x => otdrIds.Contains(x.Id)));

			return entities;
		}

		public static IQueryable<Rtu> GetSelectedRtusQuery(this OxDataContext ctx, CurrentProject acc,
			IEnumerable<Guid> rtuIds)
		{
			var entities = OxDataContextExtensions.DefaultSortRtu(ctx.Rtus.Where(x => x.AccountId == acc.AccountId).Where(x => rtuIds.Contains(x.Id)));

			return entities;
		}

		#region FiberType

		public static IQueryable<FiberType> GetSelectedFiberTypesQuery(this OxDataContext ctx, CurrentProject acc,
			IEnumerable<Guid> fiberTypeIds)
		{
			var entities = OxDataContextExtensions.DefaultSortFiberTypes(ctx.FiberTypes.Where(x => x.AccountId == acc.AccountId).Where(x => fiberTypeIds.Contains(x.Id)).Include(x => x.FiberParams));

			return entities;
		}
		
		#endregion

		/// <summary>
		/// Loads files with their bodies and returns them in the order of the caller's id list, not
		/// in database order. ToArray runs the query first, so the IndexOf sort happens in memory.
		/// Example: for ids [B, A, C], IndexOf gives B=0, A=1, C=2, so the result is B, A, C. Ids
		/// with no matching file in the account are left out of the result.
		/// </summary>
		public static OpticalTesterFile[] GetSelectedOltsFilesQueryWithBody(this OxDataContext ctx, CurrentProject acc, List<Guid> oltsFileIds)
		{
			var oltsFiles = ctx.Files.OfType<OpticalTesterFile>().Include(x=>x.FileBody).Where(x => x.AccountId == acc.AccountId).Where(x => oltsFileIds.Contains(x.Id)).ToArray().OrderBy(x =>
					{
						return oltsFileIds.IndexOf(x.Id);
					})
					.ToArray();

			return oltsFiles;

		}

		/// <summary>
		/// Same pattern as the OLTS method, applied to fiberscope files: the bodies are loaded and
		/// the rows are returned in the order of fiberscopeFileIds.
		/// </summary>
		public static FiberscopeFile[] GetSelectedFiberscopeFilesQueryWithBody(this OxDataContext ctx, CurrentProject acc, List<Guid> fiberscopeFileIds)
		{
			var fiberscopeFiles = ctx.Files.OfType<FiberscopeFile>().Include(x => x.FileBody).Where(x => x.AccountId == acc.AccountId).Where(x => fiberscopeFileIds.Contains(x.Id)).ToArray().OrderBy(x =>
					{
						return fiberscopeFileIds.IndexOf(x.Id);
					})
					.ToArray();

			return fiberscopeFiles;

		}

		/// <summary>
		/// Same pattern applied to LinkMapFile rows, returned in the order of vsCoutFileIds.
		/// </summary>
		public static LinkMapFile[] GetSelectedVScoutFilesQueryWithBody(this OxDataContext ctx, CurrentProject acc, List<Guid> vsCoutFileIds)
		{
			var vsCoutFiles = ctx.Files.OfType<LinkMapFile>().Include(x => x.FileBody).Where(x => x.AccountId == acc.AccountId).Where(x => vsCoutFileIds.Contains(x.Id)).ToArray().OrderBy(x =>
					{
						return vsCoutFileIds.IndexOf(x.Id);
					})
					.ToArray();

			return vsCoutFiles;
		}

		#region User / Project

		public static IQueryable<UserAccount> GetUserProjectsQuery(this OxDataContext ctx, Guid userId)
		{
			// Rows are filtered by user instead of account. Each membership arrives with its
			// account, all of that account's members and their users loaded. Rows are ordered by
			// RoleType, and ties are broken by the account's CreationDate.
			var userProjects = ctx.UserAccounts.Where(x => x.UserId == userId).Include(x => x.Account.UserAccounts.Select(y => y.User)).OrderBy(x => x.RoleType).ThenBy(x => x.Account.CreationDate);

			return userProjects;
		}

		#endregion

		#region File

		public static IQueryable<File> GetFilesQuery(this OxDataContext ctx, CurrentProject acc, FileQuerySettings querySettings = null, bool usedInCountQuery = false, bool isTracked = true)
		{
			// Unwraps the project's AccountId and hands every option on to the Guid overload.
			var files = ctx.GetFilesQuery(acc.AccountId, querySettings, usedInCountQuery, isTracked);

			return files;
		}

		public static IQueryable<File> GetFilesQuery(this OxDataContext ctx, Guid accountId, FileQuerySettings querySettings = null, bool usedInCountQuery = false, bool isTracked = true)
		{
			// With isTracked false the entities are not tracked, so changes made to them are not
			// picked up by SaveChanges; use this only for read-only listings.
			var files = (isTracked ? ctx.Files : ctx.Files.AsNoTracking()).Where(x => x.AccountId == accountId);

			return files.WithFileQuerySettings(querySettings, usedInCountQuery);
		}

		public static IQueryable<File> GetRootFilesQuery(this OxDataContext ctx, CurrentProject acc, FileQuerySettings querySettings = null, bool usedInCountQuery = false, bool isTracked = true)
		{
			var files = ctx.GetCollectionOrRootFilesQuery(acc, null, querySettings, usedInCountQuery, isTracked);

			return files;
		}

		public static IQueryable<File> GetCollectionFilesQuery(this OxDataContext ctx, CurrentProject acc, Guid collectionId, FileQuerySettings querySettings = null, bool usedInCountQuery = false, bool isTracked = true)
		{
			var files = ctx.GetCollectionOrRootFilesQuery(acc, collectionId, querySettings, usedInCountQuery, isTracked);

			return files;
		}

		/// <summary>
		/// Shared by GetRootFilesQuery, which passes null for files with no parent tag, and
		/// GetCollectionFilesQuery, which passes one collection's id. Only files directly in that
		/// collection match.
		/// </summary>
		public static IQueryable<File> GetCollectionOrRootFilesQuery(this OxDataContext ctx, CurrentProject acc, Guid? collectionId, FileQuerySettings querySettings = null, bool usedInCountQuery = false, bool isTracked = true)
		{
			var entities = ctx.Files.Where(x => x.AccountId == acc.AccountId).Where(x => x.ParentTagId == collectionId);

			return (isTracked ? entities : entities.AsNoTracking()).WithFileQuerySettings(querySettings, usedInCountQuery);
		}

		#region Report

		public static IQueryable<File> GetReportFilesQuery(this OxDataContext ctx, CurrentProject acc, Guid reportId, FileQuerySettings querySettings = null, bool usedInCountQuery = false, bool isTracked = true)
		{
			// Default report templates and account report templates are linked to files through
			// different navigation properties, so the filter is picked at run time. The cast gives
			// the conditional expression a common type for its two lambdas. The
			// FirstOrDefault(...) != null test acts as "the file is linked to this report".
			Expression<Func<File, bool>> whereClause = DefaultReportTemplate.IsDefaultReportId(reportId)
				? (Expression<Func<File, bool>>)(ex => ex.DefaultReports.FirstOrDefault(y => y.Id == reportId) != null)
				: (ex => ex.Reports.FirstOrDefault(y => y.Id == reportId) != null);

			var entities = ctx.Files.Where(x => x.AccountId == acc.AccountId).Where(whereClause);

			return (isTracked ? entities : entities.AsNoTracking()).WithFileQuerySettings(querySettings, usedInCountQuery);
		}

		#endregion


		#region Otdr

		/// <summary>
		/// Matches SOR files by both the optical module serial number and the mainframe id; a file
		/// that differs in either field is not returned. The SorFile query is returned as
		/// IQueryable&lt;File&gt; through interface covariance.
		/// </summary>
		public static IQueryable<File> GetOtdrFilesQuery(this OxDataContext ctx, CurrentProject acc, string opticalModuleSerialNumber, string otdrMainframeId, FileQuerySettings querySettings = null, bool usedInCountQuery = false, bool isTracked = true)
		{
			var files =
				ctx.Files.OfType<SorFile>()
					.Where(x => x.AccountId == acc.AccountId)
					.Where(x => x.OpticalModuleSerialNumber == opticalModuleSerialNumber && x.OtdrMainframeId == otdrMainframeId); ;


			return (isTracked ? files : files.AsNoTracking()).WithFileQuerySettings(querySettings, usedInCountQuery);
		}

		public static IQueryable<File> GetRootRouteFilesQuery(this OxDataContext ctx, CurrentProject acc, FileQuerySettings querySettings = null, bool usedInCountQuery = false, bool isTracked = true)
		{
			// Selects SOR files that are linked to any route; GetRouteFilesQuery below narrows
			// this to a single route.
			var files =
				ctx.Files.OfType<SorFile>()
					.Where(x => x.AccountId == acc.AccountId)
					.Where(x => x.RouteId != null);

			return (isTracked ? files : files.AsNoTracking()).WithFileQuerySettings(querySettings, usedInCountQuery);
		}

		public static IQueryable<File> GetRouteFilesQuery(this OxDataContext ctx, CurrentProject acc, Guid routeId, FileQuerySettings querySettings = null, bool usedInCountQuery = false, bool isTracked = true)
		{
			var files =
				ctx.Files.OfType<SorFile>()
					.Where(x => x.AccountId == acc.AccountId)
					.Where(x => x.RouteId == routeId);

			return (isTracked ? files : files.AsNoTracking()).WithFileQuerySettings(querySettings, usedInCountQuery);
		}

		/// <summary>
		/// Returns SOR files whose module serial and mainframe id match an OTDR or an RTU in the
		/// account. Unlike the overloads above, this one has no isTracked option.
		/// </summary>
		public static IQueryable<File> GetOtdrFilesQuery(this OxDataContext ctx, CurrentProject acc, FileQuerySettings querySettings = null, bool usedInCountQuery = false)
		{
			var files = ctx.Files.OfType<SorFile>().Where(x => x.AccountId == acc.AccountId);
			var otdrs = ctx.GetOtdrsQuery(acc);
			var rtus = ctx.GetRtusQuery(acc);

			// Joins on an anonymous composite key. Its property names and types must match on both
			// sides, which is why MainframeId is renamed to OtdrMainframeId.
			var filesByOtdrs = from sorFile in files
														 join otdr in otdrs on new {sorFile.OpticalModuleSerialNumber, sorFile.OtdrMainframeId } equals new {otdr.OpticalModuleSerialNumber, OtdrMainframeId = otdr.MainframeId} 
														 select sorFile;

			var filesByRtus = from sorFile in files
				join rtu in rtus on new {sorFile.OpticalModuleSerialNumber, sorFile.OtdrMainframeId} equals new {rtu.OpticalModuleSerialNumber, OtdrMainframeId = rtu.MainframeId}
				select sorFile;

			// Concat becomes UNION ALL, so duplicates are kept. A file that matches both an OTDR
			// and an RTU appears twice, and so does a file whose key matches more than one device.
			return filesByOtdrs.Concat(filesByRtus).WithFileQuerySettings(querySettings, usedInCountQuery);
		}
		
		#endregion

		#region ProtoCable

		/// <summary>
		/// Returns cable instance files that are based on the given proto cable.
		/// </summary>
		public static IQueryable<File> GetProtoCableFilesQuery(this OxDataContext ctx, CurrentProject acc, Guid protoCableId,  FileQuerySettings querySettings = null, bool usedInCountQuery = false, bool isTracked = true)
		{
			var entities = ctx.Files.OfType<CableInstanceFile>()
				.Where(x => x.AccountId == acc.AccountId)
				.Where(x => x.ProtoCableId == protoCableId);

			
			return (isTracked ? entities : entities.AsNoTracking()).WithFileQuerySettings(querySettings, usedInCountQuery);
		}

		public static IQueryable<File> GetCableInstanceFilesQuery(this OxDataContext ctx, CurrentProject acc, string filter, bool includeCables, bool includeModules, FileQuerySettings querySettings = null, bool usedInCountQuery = false)
		{
			// A null filter throws here, before any query is built. An empty string matches every
			// name, because Contains("") is true.
			var filterLower = filter.ToLower();
			var entities = ctx.Files
				.OfType<CableInstanceFile>()
				.Include (x => x.ProtoCable)
				.Where(x => x.AccountId == acc.AccountId)
				.Where(x => x.Name.ToLower().Contains(filterLower))
				.Where(x => (x.ProtoCable.IsCable && includeCables) || (!x.ProtoCable.IsCable && includeModules));

			return entities.WithFileQuerySettings(querySettings, usedInCountQuery);
		}

		public static IQueryable<File> GetCableInstanceFilesQuery(this OxDataContext ctx, CurrentProject acc, FileQuerySettings querySettings = null, bool usedInCountQuery = false, bool isTracked = true)
		{
			var entities = ctx.Files.OfType<CableInstanceFile>()
				.Where(x => x.AccountId == acc.AccountId);

			return (isTracked ? entities : entities.AsNoTracking()).WithFileQuerySettings(querySettings, usedInCountQuery);
		}
		
		/// <summary>
		/// The join keeps only files whose ProtoCableId points to a proto cable in the same
		/// account. Files without a matching proto cable are dropped.
		/// </summary>
		public static IQueryable<File> GetProtoCableFilesQuery(this OxDataContext ctx, CurrentProject acc, FileQuerySettings querySettings = null, bool usedInCountQuery = false)
		{
			var files = ctx.Files.OfType<CableInstanceFile>().Where(x => x.AccountId == acc.AccountId);
			var protoCables = ctx.ProtoCables.Where(x => x.AccountId == acc.AccountId);

			var entitiesByOtdrs = from sorFile in files
				join protoCable in protoCables on sorFile.ProtoCableId equals protoCable.Id
				select sorFile;

			return entitiesByOtdrs.WithFileQuerySettings(querySettings, usedInCountQuery);
		}

		#endregion

		#region Selected

		public static IQueryable<File> GetSelectedFilesQuery(this OxDataContext ctx, CurrentProject acc, IEnumerable<Guid> fileIds, FileQuerySettings querySettings = null, bool usedInCountQuery = false)
		{
			// Files are found by id within the account, so ids from other accounts match nothing;
			// an empty id list returns no rows.
			var entities = ctx.Files.Where(x => x.AccountId == acc.AccountId).Where(x => fileIds.Contains(x.Id));

			return entities.WithFileQuerySettings(querySettings, usedInCountQuery);
		}

		#endregion

		/// <summary>
		/// Returns, for each distinct file-type extension among the given files, the names already
		/// used by files of that type in the target collection. Null means the root. The files
		/// themselves only decide which extensions are looked up.
		/// </summary>
		public static Dictionary<string, List<string>> GetExistingFileNamesInCollectionForFiles(this OxDataContext ctx, Guid accountId, Guid? collectionId, List<File> files)
		{
			var q = ctx.Files.Where(x => x.AccountId == accountId).Where(x => x.ParentTagId == collectionId);

			var types = files.Select(f => f.ToFileType());
			// Distinct is needed because ToDictionary throws on a duplicate key. For example, two
			// SOR files and one PDF give two keys.
			var exts = types.Select(t => t.ToTypeString()).Distinct();

			// ToList runs inside ToDictionary, so one database query is sent per distinct
			// extension, and all of them finish before this method returns.
			var existingNamesByExts = exts.ToDictionary(ext => ext, ext => q.WithExtension(ext).Select(f => f.Name).ToList());

			return existingNamesByExts;
		}
		#endregion

		public static IQueryable<File> GetFilterFilesQuery(this OxDataContext ctx, CurrentProject acc, FilterParameters filter, FileQuerySettings querySettings = null, bool usedInCountQuery = false)
		{
			// SOR filters need SOR-only columns, so they use the SorFile subset and a SOR
			// predicate. Other filters use a general predicate on all files. In both branches a
			// null predicate means no extra condition.
			if(filter.IsFilterBySor)
			{
				var files = ctx.Files.OfType<SorFile>().Where(x => x.AccountId == acc.AccountId);
				var predicate = filter.ToSorPredicate();

				return (predicate != null ? files.Where(predicate) : files).WithFileQuerySettings(querySettings, usedInCountQuery);
			}
			else
			{
				var files = ctx.Files.Where(x => x.AccountId == acc.AccountId);
				var predicate = filter.ToPredicate();

				return (predicate != null ? files.Where(predicate) : files).WithFileQuerySettings(querySettings, usedInCountQuery);
			}
		}

		#region RouteTags

		public static IQueryable<RouteTag> GetRouteCollectionsQuery(this OxDataContext ctx, CurrentProject acc, string orderString = null)
		{
			// The order comes from the orderString passed in rather than from a fixed default
			// sort.
			var entities = ctx.RouteTags.Where(x => x.AccountId == acc.AccountId).WithOrderBy(orderString);

			return entities;
		}
		#endregion

		#region DefaultReports

		public static IQueryable<DefaultReportTemplate> GetDefaultReportsQuery(this OxDataContext ctx, string orderString = null)
		{
			// Default report templates are not filtered by account.
			var entities = ctx.DefaultReportTemplates.WithOrderBy(orderString);

			return entities;
		}

		#endregion

		#region Reports

		public static IQueryable<ReportTemplate> GetReportsQuery(this OxDataContext ctx, CurrentProject acc, string orderString = null)
		{
			var entities = ctx.ReportTemplates.Where(x => x.AccountId == acc.AccountId).WithOrderBy(orderString);

			return entities;
		}

		public static IQueryable<ReportTemplate> GetSelectedReportsQuery(this OxDataContext ctx, CurrentProject acc, IEnumerable<Guid> reportIds)
		{
			var entities = ctx.ReportTemplates.Where(x => x.AccountId == acc.AccountId).Where(x => reportIds.Contains(x.Id));

			return entities;
		}

		#endregion

		public static IQueryable<Tag> GetCollectionsQuery(this OxDataContext ctx, CurrentProject acc, string orderString = null, bool includeCollection = false)
		{
			// Unwraps AccountId and calls the Guid overload, so both overloads give the same
			// results for the same account.
			var collections = ctx.GetCollectionsQuery(acc.AccountId, orderString, includeCollection);

			return collections;
		}

		public static IQueryable<Tag> GetCollectionsQuery(this OxDataContext ctx, Guid accountId, string orderString = null, bool includeCollection = false)
		{
			var collections = ctx.Tags.Where(x => x.AccountId == accountId);

			// Loads ParentTag only on request, for callers that need each collection's parent.
			if(includeCollection)
				collections = collections.Include(x => x.ParentTag);

			return collections.WithOrderBy(orderString);
		}

		public static IQueryable<Tag> GetSelectedTagQuery(this OxDataContext ctx, CurrentProject acc, IEnumerable<Guid> collectionIds, string orderString = null)
		{
			var entities = ctx.Tags.Where(x => x.AccountId == acc.AccountId).Where(x => collectionIds.Contains(x.Id)).WithOrderBy(orderString);

			return entities;
		}

		public static IQueryable<Filter> GetFiltersQuery(this OxDataContext ctx, CurrentProject acc, string orderString = null)
		{
			var filters = ctx.Filters.Where(x => x.AccountId == acc.AccountId).WithOrderBy(orderString);

			return filters;
		}

		/// <summary>
		/// Searches file names with a SQL LIKE pattern built from searchText. If collectionId is
		/// given, the search is limited to files under that collection and its subcollections.
		/// </summary>
		public static IQueryable<FileSearch> GetSearchFilesQuery(this OxDataContext ctx, CurrentProject acc, int pageSize, string searchText, Guid? collectionId, FileQuerySettings querySettings)
		{
			var files = ctx.Files.Where(x => x.AccountId == acc.AccountId);

			if(collectionId.HasValue)
			{
				// This loads the collection immediately, in a separate query, before the file
				// query is composed.
				var collection = ctx.DoGetCollection(acc, collectionId.Value, false, false);
				var path = GetPathForSubcollectionSearch(collection);

				// Matching on the path prefix includes files at any depth under the collection,
				// not only its direct children.
				files = files.Where(x => x.FilePath.StartsWith(path));
			}

			// The LIKE pattern comes straight from the caller; without wildcards it only matches
			// whole names. Take comes before OrderBy, so up to pageSize matches are picked first,
			// and only those are then sorted by NameForNaturalSort.
			var topEntities = files.Where(x => DbFunctions.Like(x.Name, searchText)).ApplyFileTypeFilter(querySettings?.TypeFilter).Take(pageSize).OrderBy(x=>x.NameForNaturalSort);

			// Each `is` test becomes a check on the entity's stored type, so each flag is set from
			// the file's concrete class. A file whose class is none of these gets all flags false.
			var entities = topEntities.Select(x => new FileSearch()
			{
				Id = x.Id,
				Name = x.Name,
				Path = x.FilePath,
				ParentId = x.ParentTagId,

				IsSor = x is SorFile,
				IsPdf = x is PdfFile,
				IsExcel = x is ExcelFile,
				IsOxScheme = x is OxSchemeFile,
				IsBidir = x is BidirFile,
				IsCompare = x is CompareManyFile,
				IsCableInstance = x is CableInstanceFile,
				isFiberscope = x is FiberscopeFile,
				isOpticalTester = x is OpticalTesterFile,
				isLinkMap = x is LinkMapFile,
			});

			return entities;
		}

		/// <summary>
		/// Searches collection names with LIKE, optionally under a given collection. The collection
		/// itself is excluded, so only subcollections can match.
		/// </summary>
		public static IQueryable<CollectionSearch> GetSearchCollectionsQuery(this OxDataContext ctx, CurrentProject acc, int pageSize, string searchText, Guid? collectionId)
		{
			var collections = ctx.Tags.Where(x => x.AccountId == acc.AccountId);

			if(collectionId.HasValue)
			{
				var collection = ctx.DoGetCollection(acc, collectionId.Value, false, false);
				var path = GetPathForSubcollectionSearch(collection);

				collections = collections.Where(x => x.TagPath.StartsWith(path) && x.Id != collectionId);
			}

			// Here too Take runs before DefaultSortTag, so the sort orders only the page already
			// picked; the projection keeps the id, name, path and parent id.
			var entities = collections.Where(x => DbFunctions.Like(x.Name, searchText)).Take(pageSize).DefaultSortTag().Select(x => new CollectionSearch() { Id = x.Id, Name = x.Name, Path = x.TagPath, ParentId = x.ParentTag_Id });

			return entities;
		}

		/// <summary>
		/// Adds a backslash so the prefix test matches only entries below this collection. Example:
		/// TagPath "A\B" gives "A\B\", which matches "A\B\C" but not a sibling "A\BC".
		/// </summary>
		private static string GetPathForSubcollectionSearch(Tag collection)
		{
			return collection.TagPath + "\\";
		}
	}
}
