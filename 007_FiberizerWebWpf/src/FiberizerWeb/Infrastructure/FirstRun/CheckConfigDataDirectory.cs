/*
 * A first-run step that makes the DataDirectory app setting equal to the directory it was given.
 * If the setting differs, it writes the new value into the executable's config file and reloads
 * appSettings.
 */
using System.Configuration;

namespace FiberizerWeb.Infrastructure.FirstRun
{
    internal class CheckConfigDataDirectory : IConfigureStep
    {
        private readonly string _dataDirectory;

        public CheckConfigDataDirectory(string dataDirectory)
        {
            _dataDirectory = dataDirectory;
        }

        public bool ShouldSkip()
        {
            // The step is skipped only on an exact string match, so a path that differs only in
            // case or a trailing slash still runs it.
            return _dataDirectory == ConfigurationManager.AppSettings["DataDirectory"];
        }

        public void Run()
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings["DataDirectory"].Value = _dataDirectory;
            config.Save(ConfigurationSaveMode.Modified);
            // Without the refresh, later AppSettings reads in this process would still return the
            // old cached value.
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
