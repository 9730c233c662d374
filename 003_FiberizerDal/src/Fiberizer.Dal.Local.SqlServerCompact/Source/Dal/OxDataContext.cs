/*
 * Defines the Entity Framework context that maps users, accounts, files, report templates, RTUs
 * and network route entities to tables. The constructor hooks object materialization so
 * DateTimeKindAttribute.Apply runs on each entity loaded from the database. It then creates an
 * OxFileSyncronizer bound to this context, passing along the fsSync flag. OnModelCreating
 * configures the one-to-one body splits, a unique index on route connections, and many-to-many
 * join tables whose names pass through PlatformAwareTableAttribute.NormalizeName.
 */
namespace FiberizerWeb.Site.DataAccessLayer.Context
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure.Annotations;
    using System.Linq.Expressions;
    using System.ComponentModel.DataAnnotations.Schema;

    using Fiberizer.Dal;
    using Fiberizer.Dal.Context;
    using FiberizerWeb.Site.DataAccessLayer.Entities;
    using Fiberizer.Dal.Context.Helper;

    public class OxDataContext : DbContext, IOxDataContext
    {
        private OxFileSyncronizer _pathSyncronizer;

        public IDbSet<User> Users { get; set; }
        public IDbSet<Account> Accounts { get; set; }
        public IDbSet<UserAccount> UserAccounts { get; set; }
        public IDbSet<UserSetting> UserSettings { get; set; }
        public DbSet<Tag> Tags { get; set; }
        public IDbSet<ReportTemplate> ReportTemplates { get; set; }
        public IDbSet<DefaultReportTemplate> DefaultReportTemplates { get; set; }
        public IDbSet<ReportTemplateBody> ReportTemplateBodies { get; set; }
        public IDbSet<DefaultReportTemplateBody> DefaultReportTemplateBodies { get; set; }
        public IDbSet<Filter> Filters { get; set; }
        public DbSet<File> Files { get; set; }
        public IDbSet<Otdr> Otdrs { get; set; }
        public IDbSet<Rtu> Rtus { get; set; }
        public IDbSet<FileBody> FileBodies { get; set; }
        public IDbSet<Relation> Relations { get; set; }
        public IDbSet<FiberizerApi.DAL.Entities.UserNetwork.ProtoCable> ProtoCables { get; set; }
        public IDbSet<FiberizerApi.DAL.Entities.UserNetwork.Cable> Cables { get; set; }
        public IDbSet<FiberizerApi.DAL.Entities.UserNetwork.Location> Locations { get; set; }
        public IDbSet<FiberizerApi.DAL.Entities.UserNetwork.NetRoute> NetRoutes { get; set; }

        public IDbSet<StandardConnector> StandardConnectors { get; set; }
        public IDbSet<StandardFiber> StandardFibers { get; set; }
        public IDbSet<FiberizerApi.DAL.Entities.UserNetwork2.OdfType> OdfTypes { get; set; }
        public IDbSet<FiberizerApi.DAL.Entities.UserNetwork2.FiberType> FiberTypes { get; set; }
        public IDbSet<FiberizerApi.DAL.Entities.UserNetwork2.FiberParam> FiberParams { get; set; }
        public IDbSet<FiberizerApi.DAL.Entities.UserNetwork2.Route> Routes { get; set; }
        public IDbSet<FiberizerApi.DAL.Entities.UserNetwork2.RouteTag> RouteTags { get; set; }

        public IDbSet<RtuRouteConnection> RtuRouteConnections { get; set; }

        public IDbSet<RtuPort> RtuPorts { get; set; }

        /// <summary>
        /// The parameterless form turns file-system sync on by passing true.
        /// </summary>
        public OxDataContext() : this(true) { }

        public OxDataContext(bool fsSync)
        {
            // apply UTC DateTimeKind
            ((System.Data.Entity.Infrastructure.IObjectContextAdapter)this).ObjectContext.ObjectMaterialized += (sender, e) => { DateTimeKindAttribute.Apply(e.Entity); };
            // Runs after the materialization hook is attached and receives this context itself.
            _pathSyncronizer = new OxFileSyncronizer(this, fsSync);
        }

        /// <summary>
        /// The explicit interface member returns nothing, so the affected-row count from
        /// DbContext.SaveChanges is dropped for callers using IOxDataContext.
        /// </summary>
        void IOxDataContext.SaveChanges()
        {
            SaveChanges();
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // This line and the next describe one File–FileBody pair from both ends: FileBody is
            // the dependent that shares File's key.
            modelBuilder.Entity<FileBody>().HasRequired(x => x.File).WithRequiredDependent();
            // Deleting a File cascades to its FileBody row.
            modelBuilder.Entity<File>().HasRequired(x => x.FileBody).WithRequiredPrincipal().WillCascadeOnDelete(true);
            // Report templates use the same principal/dependent split as files, but with no
            // cascade delete configured.
            modelBuilder.Entity<ReportTemplateBody>().HasRequired(x => x.Template).WithRequiredDependent();
            modelBuilder.Entity<ReportTemplate>().HasRequired(x => x.Body).WithRequiredPrincipal();
            modelBuilder.Entity<DefaultReportTemplateBody>().HasRequired(x => x.Template).WithRequiredDependent();
            modelBuilder.Entity<DefaultReportTemplate>().HasRequired(x => x.Body).WithRequiredPrincipal();
            // Only the Rtu side of this relationship is named, and no inverse navigation is given
            // here.
            modelBuilder.Entity<Rtu>().HasMany(x => x.Connections);
            // A unique index on RouteId lets each route appear in at most one RtuRouteConnection.
            // A second row with the same RouteId fails when the changes are saved.
            modelBuilder.Entity<RtuRouteConnection>().Property(x => x.RouteId).HasColumnAnnotation(
                IndexAnnotation.AnnotationName, new IndexAnnotation(new IndexAttribute("IX_RtuRouteConnection_RouteId") { IsUnique = true }));
            
            // This sets up the many-to-many link between RouteTag and Route. The left key,
            // RouteTagId, refers to the RouteTag side, and RouteId refers to Route.
            modelBuilder.Entity<FiberizerApi.DAL.Entities.UserNetwork2.RouteTag>()
                .HasMany<FiberizerApi.DAL.Entities.UserNetwork2.Route>(e => e.Routes)
                .WithMany(c => c.Tags)
                .Map(m =>
                {
                    m.MapLeftKey("RouteTagId");
                    m.MapRightKey("RouteId");
                    m.ToTable(PlatformAwareTableAttribute.NormalizeName("rt.RouteTagRoutes"));
                });

            // File keeps separate collections, Reports and DefaultReports, so each template kind
            // gets its own join table. Key column names are left to convention.
            modelBuilder.Entity<ReportTemplate>()
                .HasMany<File>(e => e.ReportFiles)
                .WithMany(c => c.Reports)
                .Map(m => m.ToTable(PlatformAwareTableAttribute.NormalizeName("ReportTemplateFiles")));

            modelBuilder.Entity<DefaultReportTemplate>()
                .HasMany<File>(e => e.ReportFiles)
                .WithMany(c => c.DefaultReports)
                .Map(m => m.ToTable(PlatformAwareTableAttribute.NormalizeName("FileDefaultReportTemplates")));
            
            base.OnModelCreating(modelBuilder);
        }
    }
}
