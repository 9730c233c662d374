/*
 * Declares project-scoped management of routes, their collections and RTU connections. Collections
 * form a tree through a nullable parent id, and routes are added to or removed from collections by
 * id pairs.
 */
using System;
using System.Collections.Generic;
using Fiberizer.Dal.Models;
using FiberizerApi.DAL.Entities.UserNetwork2;
using FiberizerApi.Shared.Models;
using FiberizerWeb.Site.DataAccessLayer.Entities;

namespace Fiberizer.Dal
{
    public interface IRoutesRepository
    {
        ApiRouteCollectionRoot GetRouteCollectionsRoot(CurrentProject acc);
        /// <summary>
        /// A null parentId is accepted. orderString is passed as a string.
        /// </summary>
        List<RouteTag> GetRouteCollections(CurrentProject acc, Guid? parentId, string orderString);
        RouteTag GetRouteCollection(CurrentProject acc, Guid collectionId);
        void RemoveRouteCollections(CurrentProject acc, List<Guid> collectionIds);
        RouteTag CreateRouteCollection(CurrentProject acc, string name, Guid? parentId);
        RouteTag PatchCollection(CurrentProject acc, Guid collectionId, PatchCollection patch);
        Route PatchRoute(CurrentProject acc, Guid routeId, PatchRoute patch);
        void AddRouteToCollection(CurrentProject acc, Guid collectionId, Guid routeId);
        void RemoveRouteFromCollection(CurrentProject acc, Guid collectionId, Guid routeId);

        Route GetRoute(CurrentProject acc, Guid routeId, bool includeCollections, bool includeRtuConnections);
        /// <summary>
        /// collectionId may be null.
        /// </summary>
        Route AddRoute(CurrentProject acc, ApiRoute routeToAdd, Guid? collectionId);
        /// <summary>
        /// Attaches a connection to the route given by routeId.
        /// </summary>
        RtuRouteConnection AddRtuRouteConnection(CurrentProject acc, Guid routeId, ApiRtuRouteConnection connection);

        List<Route> GetRoutes(CurrentProject acc, bool includeCollections = false, bool includerRtuConnections = false); // just get a flat list of all routes
        void RemoveRoutes(CurrentProject acc, List<Guid> routeIds);
        /// <summary>
        /// Identifies the connection by route id alone, with no separate connection id.
        /// </summary>
        void RemoveRtuRouteConnection(CurrentProject acc, Guid routeId);
    }
}
