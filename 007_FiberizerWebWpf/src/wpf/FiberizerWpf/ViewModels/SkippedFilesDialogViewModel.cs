using System.Collections.Generic;
using System.Linq;
using Fiberizer.Common;
using FiberizerShared;
using FiberizerWeb.Shared.Infrastructure;

namespace FiberizerWeb.ViewModels.Dialogs
{
    // Lists the files an upload left out, with the reason when known.
    public class SkippedFilesDialogViewModel : ScreenDialogViewModel
    {
        public SkippedFilesDialogViewModel(List<SkippedFile> skippedFiles)
        {
            SkippedFiles = skippedFiles.Select(x => x.Error == null ? x.Name : x.Name + ": " + ("IDS_Error_" + x.Error).Translate()).ToList();
            CanOk = true;
        }

        public List<string> SkippedFiles { get; }
    }
}
