/*
 * Checks that the chosen drive has room for twice the size of the bundle's source file before
 * installing. If it does not, it shows a message box, quits the engine with exit code 1603 and
 * closes the UI.
 */
using Languages;
using System.ComponentModel.Composition;
using System.IO;
using InstallerUI.Infrastructure.Abstract;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUI.Infrastructure.Helpers
{
    [Export]
    public class DiskSpaceChecker
    {
        private readonly Engine _engine;

        private readonly IUiInteractionService _interactionService;

        [ImportingConstructor]
        public DiskSpaceChecker(Engine engine, IUiInteractionService interactionService)
        {
            this._engine = engine;
            this._interactionService = interactionService;
        }

        public void Run(string drive)
        {
            var folderToInstall = this._engine.StringVariables["WixBundleOriginalSource"];
            // When no file exists at the source path, a fixed byte count is used as its size.
            long bundleOriginalSourceSize =  File.Exists(folderToInstall) ? new FileInfo(folderToInstall).Length : 241172480L;
            // Double the source size is required, e.g. a 100 MB source file needs 200 MB free.
            var requiredBytes = bundleOriginalSourceSize * 2;
            var driveInfo = new DriveInfo(drive);
            var remainedSpaceOnDrive = driveInfo.AvailableFreeSpace;
            // The comparison is strict, so free space exactly equal to requiredBytes still fails
            // the check.
            if (requiredBytes < remainedSpaceOnDrive)
                return;

            // The MB figure is truncated by integer division, e.g. 300,000,000 bytes shows as 286.
            this._interactionService.ShowMessageBoxSync($"At least {requiredBytes / 1024 / 1024} MBs on disk '{drive}' is required", Languages.Strings.IDS_Setup);
            this._engine.Quit(1603);
            this._interactionService.CloseUiAndExit();
        }
    }
}
