/*
 * Rewrites the SQLite connection string named OxDataContext in the program's config so that its
 * data source is the given database path. ShouldSkip compares the current data source with that
 * path, and Run replaces only the data source, keeping the string's other keys.
 */
using System.Configuration;
using System.Data.SQLite;

namespace FiberizerWeb.Infrastructure.FirstRun
{
    /// <summary>
    /// Points the connection string OxDataContext of the program's config at the local database file.
    /// </summary>
    internal class CheckConfigConnectionString : IConfigureStep
    {
        private const string Name = "OxDataContext";
        private readonly string _oxSdfPath;

        public CheckConfigConnectionString(string oxSdfPath)
        {
            _oxSdfPath = oxSdfPath;
        }

        public bool ShouldSkip()
        {
            return new SQLiteConnectionStringBuilder(ConfigurationManager.ConnectionStrings[Name].ConnectionString).DataSource == _oxSdfPath;
        }

        public void Run()
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var setting = config.ConnectionStrings.ConnectionStrings[Name];
            setting.ConnectionString = new SQLiteConnectionStringBuilder(setting.ConnectionString) { DataSource = _oxSdfPath }.ConnectionString;
            config.Save(ConfigurationSaveMode.Modified);
            // Without this refresh, ConfigurationManager keeps serving its cached section, so
            // ShouldSkip and later readers in this process would still see the old path.
            ConfigurationManager.RefreshSection("connectionStrings");
        }
    }
}
