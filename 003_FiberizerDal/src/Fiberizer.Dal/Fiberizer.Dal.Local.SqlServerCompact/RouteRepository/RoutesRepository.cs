/*
 * Reads and changes routes, route collections (RouteTag) and their links to RTU ports, always
 * filtered by the current project's account. Every public method opens its own OxDataContext, does
 * its work, saves at most once and disposes the context, so returned entities are detached.
 * Collections form a tree through ParentTagId, and routes join collections through their Tags.
 * Bulk removals check that every requested id exists before changing anything.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using FiberizerApi.DAL.Entities.UserNetwork2;
using FiberizerApi.Shared.Models;
using FiberizerApi.Site.Infrastracture;
using FiberizerWeb.Site.DataAccessLayer.Context;
using FiberizerWeb.Site.DataAccessLayer.Entities;

namespace Fiberizer.Dal
{
	public class RoutesRepository : IRoutesRepository
	{
		/// <summary>
		/// Routes without any collection are listed by id at the root beside the collection tree.
		/// Root.Routes is left unset when there are none.
		/// </summary>
		public ApiRouteCollectionRoot GetRouteCollectionsRoot(Models.CurrentProject acc)
		{
			var info = GetLinkedRouteCollectionsAndRoutes(acc);
			var rootRoutes = info.Item1.ToRootApiRouteCollectionsTree();
			var routes = info.Item2.Where(x => x.Tags == null || x.Tags.Count == 0).ToList();

			var root = new ApiRouteCollectionRoot
			{
				Children = rootRoutes.ToList(),
			};

			if (routes.Any())
			{
				root.Routes = routes.Select(x => x.Id).ToList();
			}

			return root;
		}

		/// <summary>
		/// Loads collections, with their routes eagerly included, and routes in the same context,
		/// so both lists come from one query pass.
		/// </summary>
		private Tuple<List<RouteTag>, List<Route>> GetLinkedRouteCollectionsAndRoutes(Models.CurrentProject acc)
		{
			using (var ctx = new OxDataContext())
			{
				var collections = ctx.GetRouteCollectionsQuery(acc)
					.Include(x => x.Routes)
					.ToList();

				var routes = ctx
					.GetRoutesQuery(acc, false, false)
					.ToList();


				return new Tuple<List<RouteTag>, List<Route>>(collections, routes);
			}
		}

		public List<RouteTag> GetRouteCollections(Models.CurrentProject acc, Guid? parentId, string orderString)
		{
			using (var ctx = new OxDataContext())
			{
				var query = ctx.GetRouteCollectionsQuery(acc, orderString);
				// With no parentId only top-level collections are returned, those with a null
				// ParentTagId.
				if (parentId.HasValue)
				{
					return query.Where(x => x.ParentTagId == parentId.Value).ToList();
				}

				return query.Where(x => x.ParentTagId == null).ToList();
			}
		}

		public List<Route> GetRoutes(Models.CurrentProject acc, bool includeCollections, bool includerRtuConnections)
		{
			using (var ctx = new OxDataContext())
			{
				var query = ctx.GetRoutesQuery(acc, includeCollections, includerRtuConnections);
				return query.ToList();
			}
		}

		public void RemoveRoutes(Models.CurrentProject acc, List<Guid> routeIds)
		{
			using (var ctx = new OxDataContext())
			{
				var routes = ctx.GetSelectedRoutesQuery(acc, routeIds).ToList();
				// The check runs before anything is modified: an id that is missing or outside the
				// account aborts the whole removal.
				if (routeIds.Count != routes.Count)
				{
					throw new NotFoundIdException("route id not found");
				}

				foreach (var route in routes)
				{
					var routeIdToDelete = route.Id;

					var sorFiles = ctx.Files
						.OfType<SorFile>()
						.Include(x => x.FileBody)
						.Where(x => x.AccountId == acc.AccountId && x.RouteId == routeIdToDelete);
					// SOR files stay in place and only lose their route link, so deleting a route
					// never deletes measurement files.
					foreach (var sorFile in sorFiles)
					{
						sorFile.Route = null;
						sorFile.RouteId = null;
					}

					ctx.RtuRouteConnections.BatchDelete(x => x.RouteId == routeIdToDelete);
					ctx.Routes.Remove(route);
				}

				// One SaveChanges commits every route's changes together.
				ctx.SaveChanges();
			}
		}

		public void RemoveRtuRouteConnection(Models.CurrentProject acc, Guid routeId)
		{
			using (var ctx = new OxDataContext())
			{
				// RTU connections are requested here so Connection is loaded for the null check.
				var route = ctx.DoGetRoute(acc, routeId, false, true);
				if (route.Connection == null)
				{
					throw new ConflictException("no connection is present");
				}

				ctx.RtuRouteConnections.Remove(route.Connection);
				ctx.SaveChanges();
			}
		}

		public RouteTag GetRouteCollection(Models.CurrentProject acc, Guid collectionId)
		{
			using (var ctx = new OxDataContext())
			{
				return ctx.DoGetRouteCollection(acc, collectionId);
			}
		}

		public void RemoveRouteCollections(Models.CurrentProject acc, List<Guid> collectionIds)
		{
			using (var ctx = new OxDataContext())
			{
				var collections = ctx.GetSelectedRouteCollectionsForDeletingQuery(acc, collectionIds).ToList();
				// All requested ids must resolve before any collection is touched.
				if (collectionIds.Count != collections.Count)
				{
					throw new NotFoundIdException("route collection id not found");
				}

				foreach (var collection in collections)
				{
					DoRemoveRouteCollection(ctx, collection);
				}

				ctx.SaveChanges();
			}
		}

		public RouteTag CreateRouteCollection(Models.CurrentProject acc, string name, Guid? parentId)
		{
			using (var ctx = new OxDataContext())
			{
				// A null parentId creates a top-level collection.
				var parent = parentId != null ? ctx.DoGetRouteCollection(acc, parentId.Value) : null;

				var collection = new RouteTag
				{
					Id = Guid.NewGuid(),
					Name = name,
					ParentTag = parent,
					AccountId = acc.AccountId
				};

				ctx.RouteTags.Add(collection);
				ctx.SaveChanges();

				return collection;
			}
		}

		public RouteTag PatchCollection(Models.CurrentProject acc, Guid collectionId, PatchCollection patch)
		{
			using (var ctx = new OxDataContext())
			{
				// With change detection off, only properties flagged IsModified below are written.
				// Without those flags nothing would be saved.
				ctx.Configuration.AutoDetectChangesEnabled = false;
				ctx.Configuration.ValidateOnSaveEnabled = false;

				var collection = ctx.DoGetRouteCollection(acc, collectionId);
				var entry = ctx.Entry(collection);

				if (patch.IncludeName)
				{
					collection.Name = patch.Name;
					entry.Property(p => p.Name).IsModified = true;
				}

				if (patch.IncludeParentId)
				{
					// A given ParentId must resolve to a collection of this account. A null
					// ParentId moves the collection to the top level.
					collection.ParentTagId = patch.ParentId == null ? (Guid?)null : ctx.DoGetRouteCollection(acc, patch.ParentId.Value).Id;
					entry.Property(p => p.ParentTagId).IsModified = true;
				}

				ctx.SaveChanges();

				return collection;
			}
		}

		public Route PatchRoute(Models.CurrentProject acc, Guid routeId, PatchRoute patch)
		{
			using (var ctx = new OxDataContext())
			{
				// Same partial-update scheme as PatchCollection: only the NameA and NameB
				// properties flagged below are written.
				ctx.Configuration.AutoDetectChangesEnabled = false;
				ctx.Configuration.ValidateOnSaveEnabled = false;

				var route = ctx.DoGetRoute(acc, routeId, false, false);
				var entry = ctx.Entry(route);

				if (patch.IncludeNameA)
				{
					route.NameA = patch.NameA;
					entry.Property(p => p.NameA).IsModified = true;
				}

				if (patch.IncludeNameB)
				{
					route.NameB = patch.NameB;
					entry.Property(p => p.NameB).IsModified = true;
				}

				ctx.SaveChanges();

				return route;
			}
		}

		public void AddRouteToCollection(Models.CurrentProject acc, Guid collectionId, Guid routeId)
		{
			using (var ctx = new OxDataContext())
			{
				var route = ctx.DoGetRoute(acc, routeId, true, false);
				// Adding a route to a collection it already belongs to is rejected with a
				// conflict.
				if (route.Tags.Any(x => x.Id == collectionId))
				{
					throw new ConflictException("route is already in the collection");
				}

				route.Tags.Add(ctx.DoGetRouteCollection(acc, collectionId));
				ctx.SaveChanges();
			}
		}

		public void RemoveRouteFromCollection(Models.CurrentProject acc, Guid collectionId, Guid routeId)
		{
			using (var ctx = new OxDataContext())
			{
				var route = ctx.DoGetRoute(acc, routeId, true, false);
				// The collection is searched only among this route's Tags, so an existing
				// collection that does not hold the route also gives NotFound.
				var collection = route.Tags.SingleOrDefault(x => x.Id == collectionId);
				if (collection == null)
				{
					throw new NotFoundIdException("collectionId");
				}

				route.Tags.Remove(collection);
				ctx.SaveChanges();
			}
		}

		public Route GetRoute(Models.CurrentProject acc, Guid routeId, bool includeCollections, bool includeRtuConnections)
		{
			using (var ctx = new OxDataContext())
			{
				var route = ctx.DoGetRoute(acc, routeId, includeCollections, includeRtuConnections);
				return route;
			}
		}

		public Route AddRoute(Models.CurrentProject acc, ApiRoute apiRoute, Guid? collectionId)
		{
			using (var ctx = new OxDataContext())
			{
				var routeId = Guid.NewGuid();

				var tag = collectionId.HasValue ? ctx.DoGetRouteCollection(acc, collectionId.Value) : null;
				var route = new Route
				{
					Id = routeId,
					NameA = apiRoute.NameA,
					NameB = apiRoute.NameB,
					AccountId = acc.AccountId,
				};
				if (tag != null)
				{
					route.Tags = new List<RouteTag> { tag };
				}

				ctx.Routes.Add(route);
				ctx.SaveChanges();
				return route;
			}
		}

		public RtuRouteConnection AddRtuRouteConnection(Models.CurrentProject acc, Guid routeId, ApiRtuRouteConnection connection)
		{
			using (var ctx = new OxDataContext())
			{
				// The route id in the URL must match the one in the body.
				if (routeId != connection.RouteId)
				{
					throw new BadRequestException("routeId mismatch");
				}

				var route = ctx.DoGetRoute(acc, routeId, false, true);
				// A route may have only one RTU connection.
				if (route.Connection != null)
				{
					throw new ConflictException("connection already exists");
				}

				var con = GetRtuRouteConnection(ctx, acc, routeId, connection);
				route.Connections.Add(con);
				ctx.SaveChanges();
				return con;
			}
		}

		private RtuRouteConnection GetRtuRouteConnection(OxDataContext ctx, Models.CurrentProject acc, Guid currentRouteId, ApiRtuRouteConnection connection)
		{
			if (connection == null)
			{
				return null;
			}

			ValidateOrThrowRtuPort(acc, connection.RtuId, connection.PortNumber);

			return new RtuRouteConnection
			{
				RouteId = currentRouteId,
				RtuId = connection.RtuId,
				PortNumber = connection.PortNumber,
				InverseDirection = connection.InverseDirection,
				FiberNumber = connection.FiberNumber,
			};
		}

		/// <summary>
		/// Uses a separate context and only reads. It rejects a port number already used by any of
		/// this RTU's connections, for example port 3 when another route is already on port 3. A
		/// null Connections list skips the check.
		/// </summary>
		private void ValidateOrThrowRtuPort(Models.CurrentProject acc, Guid rtuId, int portNumber)
		{
			using (var ctx = new OxDataContext())
			{
				var rtu = ctx.DoGetRtu(acc, rtuId, true, false);
				if (rtu.Connections != null)
				{
					if (rtu.Connections.Any(x => x.PortNumber == portNumber))
					{
						throw new ConflictException("rtu port already connected");
					}
				}
			}
		}

		/// <summary>
		/// Deleting a collection lifts its contents one level up. Child collections and, when a
		/// parent exists, routes move to the parent. Without a parent, routes are just detached
		/// from the collection.
		/// </summary>
		private void DoRemoveRouteCollection(OxDataContext ctx, RouteTag collection)
		{
			// Перемещаем дочерние коллекции в родительскую
			foreach (var child in collection.Tags)
			{
				child.ParentTagId = collection.ParentTagId;
			}

			// Перемещаем маршруты в родительскую коллекцию
			if (collection.ParentTag != null)
			{
				foreach (var route in collection.Routes)
				{
					collection.ParentTag.Routes.Add(route);
				}
			}

			// The membership links are cleared before the collection is removed, so routes survive
			// and only lose this collection.
			collection.Routes.Clear();
			ctx.RouteTags.Remove(collection);
		}
	}
}
