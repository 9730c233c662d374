using System;
using System.IO;
using FiberizerWeb.Site.DataAccessLayer.Context;
using Xunit;

namespace Fiberizer.Tests.Dal
{
    /// <summary>
    /// A copy of the shipped database (Database/ox.sdf, made from Database/ox.sql by the build) in a temporary folder, which
    /// the connection string OxDataContext (|DataDirectory|/ox.sdf) then opens, and the folder of the files beside it (the
    /// disk mirror's root); without the database when the test makes it.
    /// </summary>
    public sealed class LocalDatabase : IDisposable
    {
        public LocalDatabase(bool withDatabase = true)
        {
            // Every instance gets a folder of its own, so nothing left by an earlier run can
            // collide with it.
            Folder = Path.Combine(Path.GetTempPath(), "ox-" + Guid.NewGuid().ToString("N"));
            DataFolder = Path.Combine(Folder, "MyCollections");
            // This also creates Folder, which the database copy needs.
            Directory.CreateDirectory(DataFolder);
            if (withDatabase)
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database", "ox.sdf"), Path.Combine(Folder, "ox.sdf"));
            // DataDirectory is shared by the whole process, which is why these tests run one after
            // another.
            AppDomain.CurrentDomain.SetData("DataDirectory", Folder);
            // The disk mirror must know its root before any context saves files.
            OxFileSyncronizer.Init(DataFolder);
        }

        public string Folder { get; }

        public string DataFolder { get; }

        public void Dispose()
        {
            // Pooled connections can keep the database file open, and the folder could not be
            // deleted while one is.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>The tests of the local database share the process-wide DataDirectory: they run one after another.</summary>
    [CollectionDefinition(Name)]
    public class LocalDatabaseCollection
    {
        public const string Name = "Local database";
    }
}
