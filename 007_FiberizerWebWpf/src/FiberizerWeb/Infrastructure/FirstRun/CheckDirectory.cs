/*
 * A first-run step that creates a directory unless it already exists.
 */
using System.IO;

namespace FiberizerWeb.Infrastructure.FirstRun
{
    internal class CheckDirectory : IConfigureStep
    {
        private readonly string _directoryPath;

        public CheckDirectory(string directoryPath)
        {
            _directoryPath = directoryPath;
        }

        public bool ShouldSkip()
        {
            // An existing directory counts as done; its contents are not checked.
            return Directory.Exists(_directoryPath);
        }

        public void Run()
        {
            Directory.CreateDirectory(_directoryPath);
        }
    }
}
