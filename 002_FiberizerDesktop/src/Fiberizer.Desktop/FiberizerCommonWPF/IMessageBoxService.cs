/*
 * Contract for dialogs: error and warning notices, notices with a contact or download link, and
 * yes/no, delete and reset prompts that return the user's choice. Init takes a contact URL.
 * AskYesNo has a blocking form alongside AskYesNoAsync.
 */
using System;
using System.Threading.Tasks;

namespace Fiberizer.Common
{
    public interface IMessageBoxService
    {
        void Init(string contactUsUrl);

        Task ShowError(string message, string caption);
        Task ShowWarning(string message, string caption);

        Task ShowWithContactUs(MyMessageBoxViewModel.MessageType msgType,
            string message, string caption);

        Task ShowUpgradeFiberizerDesktopPlus(
            MyMessageBoxViewModel.MessageType msgType, 
            string message, 
            string caption, 
            string downloadUrl);

        bool AskYesNo(string message, string caption);
        Task<bool> AskYesNoAsync(string message, string caption);

        Task<bool> AskDelete(string message, string caption, string note = null);

        Task<Tuple<bool, bool>> AskDeleteWithBox(string message, string caption,
            string note, string box);

        Task<bool> AskReset(string message, string caption);
    }
}
