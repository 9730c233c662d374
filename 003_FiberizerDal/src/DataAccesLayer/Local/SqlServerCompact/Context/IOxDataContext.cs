/*
 * Declares the Entity Framework entity sets that a data context exposes, one per stored entity
 * type, plus a save call. Repositories work through this interface rather than a concrete context.
 */
using System.Data.Entity;
using FiberizerApi.DAL.Entities.UserNetwork;
using FiberizerApi.DAL.Entities.UserNetwork2;
using FiberizerWeb.Site.DataAccessLayer.Entities;

namespace FiberizerWeb.Site.DataAccessLayer.Context
{
    public interface IOxDataContext
    {
        IDbSet<User> Users { get; set; }
        IDbSet<Account> Accounts { get; set; }
        IDbSet<UserAccount> UserAccounts { get; set; }
        IDbSet<UserSetting> UserSettings { get; set; }
        /// <summary>
        /// Tags is typed as the concrete DbSet rather than IDbSet, as is Files below. Any
        /// implementation or test double must supply a real DbSet for these two sets.
        /// </summary>
        DbSet<Tag> Tags { get; set; }
        IDbSet<ReportTemplate> ReportTemplates { get; set; }
        IDbSet<ReportTemplateBody> ReportTemplateBodies { get; set; }
        IDbSet<Filter> Filters { get; set; }
        DbSet<File> Files { get; set; }
        IDbSet<Otdr> Otdrs { get; set; }
        IDbSet<Rtu> Rtus { get; set; }
        IDbSet<FileBody> FileBodies { get; set; }
        IDbSet<Relation> Relations { get; set; }
        IDbSet<ProtoCable> ProtoCables { get; set; }
        IDbSet<Cable> Cables { get; set; }
        IDbSet<Location> Locations { get; set; }
        IDbSet<NetRoute> NetRoutes { get; set; }
        IDbSet<StandardConnector> StandardConnectors { get; set; }
        IDbSet<StandardFiber> StandardFibers { get; set; }
        IDbSet<OdfType> OdfTypes { get; set; }
        IDbSet<FiberType> FiberTypes { get; set; }
        IDbSet<FiberParam> FiberParams { get; set; }
        IDbSet<Route> Routes { get; set; }
        IDbSet<RouteTag> RouteTags { get; set; }
        IDbSet<RtuRouteConnection> RtuRouteConnections { get; set; }
        IDbSet<RtuPort> RtuPorts { get; set; }

        /// <summary>
        /// Returns void, so callers cannot read an affected-row count through this interface.
        /// </summary>
        void SaveChanges();
    }
}
