/*
 * Contract for the installer's user interface. It is initialized from a MEF composition container,
 * then run. Its Sync-suffixed methods show message boxes, a file picker, a files-in-use prompt
 * that answers with a bootstrapper Result, an obsolete-bundles notice and an admin confirmation.
 * Other members run work on the UI thread, expose the main window handle, disable the close button
 * or close the UI.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUI.Infrastructure.Abstract
{
    public interface IUiInteractionService
    {
        IUiInteractionService Initialize(CompositionContainer container);
        void Run();
        void ShowMessageBoxSync(string message, string caption = null);
        void ShowErrorMessageBoxSync(string message, string caption = null);
        void ShowErrorMessageBoxSync();
        string ShowOpenFileDialogSync(string originalPath);
        Result ShowFilesInUseSync(List<string> files, string caption);
        void ShowObsoleteBundlesInstalledSync(string[] bundles);
        bool ShowAdminConfirmationSync();
        void CloseUiAndExit();
        void DisableWindowCloseButton();
        void RunOnUiThread(Action body);
        IntPtr GetMainWindowHandle();
    }
}
