namespace FiberizerWeb.Site.DataAccessLayer.Context
{
    using System;
    using System.Data.Common;
    using System.Data.Entity;
    using System.Data.Entity.Core.Common;
    using System.Data.Entity.Infrastructure;
    using System.Data.SQLite;
    using System.Data.SQLite.EF6;

    // EF6 over SQLite (the local database ox.sdf, formerly SQL Server Compact): the SQLite provider services, and the
    // provider factory of a SQLiteConnection, which the netstandard System.Data.SQLite does not report to EF.
    public class OxDbConfiguration : DbConfiguration, IDbProviderFactoryResolver
    {
        public OxDbConfiguration()
        {
            SetProviderServices("System.Data.SQLite",
                (DbProviderServices)((IServiceProvider)SQLiteProviderFactory.Instance).GetService(typeof(DbProviderServices)));
            SetProviderFactoryResolver(this);
        }

        public DbProviderFactory ResolveProviderFactory(DbConnection connection)
        {
            return connection is SQLiteConnection ? SQLiteFactory.Instance : DbProviderFactories.GetFactory(connection);
        }
    }
}
