using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Dapper;
using Fiberizer.Dal;
using FiberizerWeb.Site.DataAccessLayer.Context;
using Xunit;

namespace Fiberizer.Tests.Dal
{
    // The local database stack (SQLite in place of SQL Server Compact) on a context of its own, until 003's
    // entities are built: EF6 with the app's config and OxDbConfiguration, and Dapper over 003 DapperContext.
    public class SqliteStackTests
    {
        private const string Schema = @"
CREATE TABLE [file_Files] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [AccountId] uniqueidentifier NOT NULL,
    [ParentTagId] uniqueidentifier NULL,
    [Name] nvarchar(800) NOT NULL);";

        [Table("file_Files")]
        public class FileRow
        {
            public Guid Id { get; set; }
            public Guid AccountId { get; set; }
            public Guid? ParentTagId { get; set; }
            public string Name { get; set; }
        }

        [DbConfigurationType(typeof(OxDbConfiguration))]
        public class FilesContext : DbContext
        {
            public FilesContext() : base("name=OxDataContext") { }
            public DbSet<FileRow> Files { get; set; }
        }

        [Fact]
        public void Ef6_and_Dapper_read_and_write_a_sqlite_database_made_from_a_script()
        {
            var dataDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataDirectory);
            AppDomain.CurrentDomain.SetData("DataDirectory", dataDirectory);
            using (var connection = new SQLiteConnection(DapperContext.ConnectionString))
            {
                connection.Open();
                connection.Execute(Schema);
            }
            Assert.True(File.Exists(Path.Combine(dataDirectory, "ox.sdf")));

            var account = Guid.NewGuid();
            var folder = Guid.NewGuid();
            var file = new FileRow { Id = Guid.NewGuid(), AccountId = account, Name = "Trace 1550.sor" };
            using (var context = new FilesContext())
            {
                context.Files.Add(file);
                context.Files.Add(new FileRow { Id = Guid.NewGuid(), AccountId = account, Name = "Report.pdf" });
                context.Files.Add(new FileRow { Id = Guid.NewGuid(), AccountId = account, ParentTagId = folder, Name = "Trace 1310.sor" });
                context.SaveChanges();
            }
            using (var context = new FilesContext())
            {
                Assert.Equal("Trace 1550.sor", context.Files.Find(file.Id).Name);
                var traces = context.Files.Where(x => x.AccountId == account && x.Name.StartsWith("Trace ")).OrderBy(x => x.Name).Select(x => x.Name).ToList();
                Assert.Equal(new[] { "Trace 1310.sor", "Trace 1550.sor" }, traces);
            }

            using (var connection = new DapperContext().CreateSqlConnection())
            {
                Assert.Equal(2, connection.ExecuteScalar<int>("SELECT count(1) FROM [file_Files] WHERE ([AccountId] = @accountId) AND ([ParentTagId] is NULL)", new { accountId = account }));
                Assert.Equal(1, connection.ExecuteScalar<int>("SELECT count(1) FROM [file_Files] WHERE ([AccountId] = @accountId) AND ([ParentTagId] = @collectionId)", new { accountId = account, collectionId = folder }));
            }
            Directory.Delete(dataDirectory, true);
        }
    }
}
