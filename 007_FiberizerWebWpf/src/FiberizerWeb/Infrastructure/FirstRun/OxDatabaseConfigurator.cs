/*
 * Builds the ordered list of first-run steps under the user's documents folder, then checks or
 * runs them. CheckIsUpToDate stops at the first step that still has work. Configure continues from
 * that step, so the usual order is CheckIsUpToDate first and Configure only when it returns false.
 */
using System;
using System.IO;
using FiberizerWeb.Utils;

namespace FiberizerWeb.Infrastructure.FirstRun
{
    public class OxDatabaseConfigurator
    {
        private readonly IConfigureStep[] _configureSteps;
        /// <summary>
        /// Shared between the two public methods: the first unfinished step found by
        /// CheckIsUpToDate, and the next step Configure will look at.
        /// </summary>
        private int _checkedStepIndex;

        public OxDatabaseConfigurator()
        {
            string myCollectionsCLL = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string oxFolder = Path.Combine(myCollectionsCLL, "My BrasaTor Files");
            string fiberizerDesktopPlus = Path.Combine(oxFolder, "Fiberizer Desktop Plus");
            string data = Path.Combine(fiberizerDesktopPlus, "_data");
            string myCollections = Path.Combine(data, "MyCollections");
            string oxSdfPath = Path.Combine(fiberizerDesktopPlus, "ox.sdf");
            string oxSdfVersionPath = Path.Combine(fiberizerDesktopPlus, $"{AssemblyHelper.GetCurrentVersion()}.version");

            // Order matters: each directory comes after its parent, and the config and database
            // steps come after the folders they point into.
            _configureSteps = new IConfigureStep[]
            {
                new CheckDirectory(oxFolder),
                new CheckDirectory(fiberizerDesktopPlus),
                new CheckDirectory(data),
                new CheckDirectory(myCollections),
                new CheckConfigDataDirectory(myCollections),
                new CheckConfigConnectionString(oxSdfPath),
                new CheckDatabaseAndReports(oxSdfPath, oxSdfVersionPath, fiberizerDesktopPlus, AppDomain.CurrentDomain.BaseDirectory)
            };
        }

        public bool CheckIsUpToDate()
        {
            _checkedStepIndex = 0;
            while (_checkedStepIndex < _configureSteps.Length)
            {
                // Example: if both outer folders exist but "_data" does not, the index stops at 2
                // and Configure starts from the third step.
                if (!_configureSteps[_checkedStepIndex].ShouldSkip())
                {
                    return false;
                }

                ++_checkedStepIndex;
            }

            return true;
        }

        public void Configure()
        {
            // After CheckIsUpToDate returns true the index equals the array length, so this loop
            // does nothing.
            while (_checkedStepIndex < _configureSteps.Length)
            {
                IConfigureStep step = _configureSteps[_checkedStepIndex];
                if (!step.ShouldSkip())
                {
                    step.Run();
                }

                ++_checkedStepIndex;
            }
        }
    }
}
