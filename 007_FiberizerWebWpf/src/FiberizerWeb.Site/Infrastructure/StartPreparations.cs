/*
 * Prepares the application at startup. It logs a version banner, lowers the default animation
 * frame rate, and starts a background task that brings the database schema up to date and then
 * creates one data context. The task is exposed through Task so other code can await it.
 */
using FiberizerWeb.Infrastructure.FirstRun;
using FiberizerWeb.Site.DataAccessLayer.Context;
using Fiberizer.Common;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;

namespace FiberizerWeb.Infrastructure
{
    public static class StartPreparations
    {
        public static Task Task { get; private set; }

        public static void Run()
        {
            var stars = new string('-', 15);
            Serilog.Log.Information($"{stars} Fiberizer Desktop Plus, version {VersionHelper.GetVersion()} {stars}");

            DecreaseGpuLoad();

            Task = Task.Run(() =>
            {
                Serilog.Log.Information($"Check database up to date");
                var configurator = new OxDatabaseConfigurator();

                if (!configurator.CheckIsUpToDate())
                {
                    configurator.Configure();
                }

                Serilog.Log.Information($"Warm up Entity Framework");
                using (new OxDataContext())
                {
                }
                Serilog.Log.Information($"Warm up finished");

            });
        }

        private static void DecreaseGpuLoad()
        {
            // Overriding metadata for Timeline a second time throws, so Run must be called only
            // once.
            Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(Timeline), new FrameworkPropertyMetadata { DefaultValue = 4 }); //4 frames per second
        }
    }
}
