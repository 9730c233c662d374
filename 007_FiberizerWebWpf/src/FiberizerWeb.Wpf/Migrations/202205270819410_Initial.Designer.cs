// The designer half of the Initial migration: its id. The model snapshots (Source, Target) were not kept; the local
// database schema is made from Database/ox.sql.
namespace FiberizerWeb.Migrations
{
    using System.Data.Entity.Migrations.Infrastructure;

    public sealed partial class Initial : IMigrationMetadata
    {
        string IMigrationMetadata.Id => "202205270819410_Initial";

        string IMigrationMetadata.Source => null;

        string IMigrationMetadata.Target => null;
    }
}
