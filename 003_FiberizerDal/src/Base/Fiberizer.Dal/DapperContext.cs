/*
 * Reads the "OxDataContext" connection string once from application configuration and creates SQL
 * Server Compact connections from it.
 */
using System.Configuration;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlServerCe;

namespace Fiberizer.Dal
{
	public class DapperContext
	{
		public static string ConnectionString { get; } = ConfigurationManager.ConnectionStrings["OxDataContext"].ConnectionString;

		public DbConnection CreateSqlConnection()
		{
			return new SqlCeConnection(ConnectionString);
		}
	}
}
