/*
 * Checks the shipped ox.sdf with raw SQL through Dapper on the connection from DapperContext,
 * bypassing the entity layer. The first test pins the schema: the table count, two named tables,
 * the local user row, one standard fiber and the two standard connectors. The second test checks
 * the file table's constraints: a second root path in the same account that differs only in case
 * is rejected, and so is a file whose account does not exist.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using Dapper;
using Fiberizer.Dal;
using Xunit;

namespace Fiberizer.Tests.Dal
{
    [Collection(LocalDatabaseCollection.Name)]
    public class ShippedDatabaseTests
    {
        private static readonly Guid LocalUser = new Guid("11111111-1111-1111-1111-111111111111");

        [Fact]
        public void ShippedDatabaseHasTheTablesTheLocalUserAndTheStandardComponents()
        {
            using (new LocalDatabase())
            using (var connection = new DapperContext().CreateSqlConnection())
            {
                var tables = connection.Query<string>("SELECT name FROM sqlite_master WHERE type = 'table'").ToList();
                // Counts every table in sqlite_master, so adding or dropping a table in the
                // shipped schema changes this number.
                Assert.Equal(31, tables.Count);
                Assert.Contains("file_Files", tables);
                Assert.Contains("rt_RouteTagRoutes", tables);
                Assert.Equal("Local user", connection.ExecuteScalar<string>("SELECT UserName FROM dbo_Users WHERE UserId = @LocalUser", new { LocalUser }));
                Assert.Equal(1, connection.ExecuteScalar<int>("SELECT count(1) FROM dbo_StandardFibers WHERE Type = 'Corning® SMF-28e+'"));
                Assert.Equal(new[] { "APC SM", "UPC SM" }, connection.Query<string>("SELECT Type FROM dbo_StandardConnectors ORDER BY Type"));
            }
        }

        [Fact]
        public void TwoFilesOfOneAccountCannotHaveOnePathInTheRootWhateverTheCase()
        {
            using (new LocalDatabase())
            using (var connection = new DapperContext().CreateSqlConnection())
            {
                var account = Guid.NewGuid();
                // The account row comes first, so the first file insert has an account to refer
                // to.
                connection.Execute("INSERT INTO dbo_Accounts (Id, CreationDate) VALUES (@account, @now)", new { account, now = DateTime.UtcNow });
                const string insert = "INSERT INTO file_Files (Id, Name, AccountId, FilePath, LastModified, AddedDateTime, Discriminator) " +
                                      "VALUES (@id, @name, @account, @path, @now, @now, 'SorFile')";
                connection.Execute(insert, new { id = Guid.NewGuid(), name = "Trace", account, path = "trace.sor", now = DateTime.UtcNow });

                // "TRACE.SOR" differs from "trace.sor" only in case, in the same account, and the
                // insert must fail.
                Assert.Throws<SQLiteException>(() =>
                    connection.Execute(insert, new { id = Guid.NewGuid(), name = "TRACE", account, path = "TRACE.SOR", now = DateTime.UtcNow }));
                // The lowercase literal matches the stored "Trace", and the count of one shows
                // that the rejected insert left no row.
                Assert.Equal(1, connection.ExecuteScalar<int>("SELECT count(1) FROM file_Files WHERE Name = 'trace'"));
                // A fresh random account id has no row in dbo_Accounts, so this insert must fail
                // as well.
                Assert.Throws<SQLiteException>(() =>
                    connection.Execute(insert, new { id = Guid.NewGuid(), name = "Orphan", account = Guid.NewGuid(), path = "orphan.sor", now = DateTime.UtcNow }));
            }
        }
    }
}
