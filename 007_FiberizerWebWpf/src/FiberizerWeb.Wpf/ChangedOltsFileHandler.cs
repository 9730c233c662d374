/*
 * Offers to save an optical tester file whose read view has changed, then either discards those
 * changes or saves the file in the background and clears them. Only OpticalTesterViewModel
 * instances that are not being edited are considered.
 */
using System.Threading.Tasks;
using FiberizerWeb.DocumentManagement.Documents;
using Fiberizer.Common;
using Languages;

namespace FiberizerWeb.Utils
{
    internal class ChangedOltsFileHandler
    {
        private readonly IMessageBoxService _messageBoxService;

        public ChangedOltsFileHandler(IMessageBoxService messageBoxService)
        {
            _messageBoxService = messageBoxService;
        }
        
        public void Run(OpticalTesterViewModelBase file)
        {
            var newFormatFile = file as OpticalTesterViewModel;
            if (newFormatFile == null)
            {
                return;
            }
            if (newFormatFile.IsEditing)
            {
                return;
            }

            if (!newFormatFile.ReadViewChanged)
            {
                return;
            }

            // Answering no clears the read-view changes without saving the file.
            if (!_messageBoxService.AskYesNo(Strings.IDS_Do_you_want_to_save_changes,
                string.Format(Strings.IDS_File_has_been_changed, file.Creator.Name + ".oxlts")))
            {
                newFormatFile.CleanupReadViewChanges();
                return;
            }

            // The save runs on the thread pool, so Run returns before it finishes. The read-view
            // changes are cleared only after Save completes.
            Task.Run(async () =>
            {
                await file.Save();
                newFormatFile.CleanupReadViewChanges();
            });
        }
    }
}
