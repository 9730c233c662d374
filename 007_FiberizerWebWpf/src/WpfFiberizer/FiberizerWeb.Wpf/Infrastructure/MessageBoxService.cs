/*
 * Every method builds a MyMessageBoxViewModel of one message type, waits for the window manager's
 * dialog to close and reads IsOkPressed from it, so the Task completes only after the user
 * answers. The contact-us link comes from Init, which must run before ShowWithContactUs or the
 * link is null. BuildDatetimeGetter reads the last write time of the file the assembly was loaded
 * from.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;

namespace Fiberizer.Common
{
    // The program's message boxes: MyMessageBoxViewModel dialogs shown by the window manager.
    public class MessageBoxService : IMessageBoxService
    {
        private readonly IWindowManager _windowManager;
        /// <summary>
        /// Null until Init is called; only ShowWithContactUs reads it.
        /// </summary>
        private string _contactUsUrl;

        public MessageBoxService(IWindowManager windowManager)
        {
            _windowManager = windowManager;
        }

        public void Init(string contactUsUrl)
        {
            _contactUsUrl = contactUsUrl;
        }

        public Task ShowError(string message, string caption)
        {
            return Show(new MyMessageBoxViewModel(message, caption, MyMessageBoxViewModel.MessageType.Error));
        }

        public Task ShowWarning(string message, string caption)
        {
            return Show(new MyMessageBoxViewModel(message, caption, MyMessageBoxViewModel.MessageType.Warning));
        }

        public Task ShowWithContactUs(MyMessageBoxViewModel.MessageType msgType, string message, string caption)
        {
            return Show(new MyMessageBoxViewModel(message, caption, msgType, contactUsUrl: _contactUsUrl));
        }

        public Task ShowUpgradeFiberizerDesktopPlus(MyMessageBoxViewModel.MessageType msgType, string message, string caption, string downloadUrl)
        {
            // The download link goes in the contact-us slot, shown with the alternate link text.
            return Show(new MyMessageBoxViewModel(message, caption, msgType, contactUsUrl: downloadUrl, useAnotherContactUsText: true));
        }

        public bool AskYesNo(string message, string caption)
        {
            // Blocks the calling thread until the dialog closes and returns its answer.
            return AskYesNoAsync(message, caption).GetAwaiter().GetResult();
        }

        public Task<bool> AskYesNoAsync(string message, string caption)
        {
            return Show(new MyMessageBoxViewModel(message, caption, MyMessageBoxViewModel.MessageType.Question));
        }

        public Task<bool> AskDelete(string message, string caption, string note = null)
        {
            return Show(new MyMessageBoxViewModel(message, caption, MyMessageBoxViewModel.MessageType.Delete, note));
        }

        public async Task<Tuple<bool, bool>> AskDeleteWithBox(string message, string caption, string note, string box)
        {
            var vm = new MyMessageBoxViewModel(message, caption, MyMessageBoxViewModel.MessageType.Delete, note) { CheckBoxNote = box };
            var ok = await Show(vm);
            // IsChecked is read after the dialog closes: the first item is whether OK was pressed,
            // the second the box's state.
            return Tuple.Create(ok, vm.IsChecked);
        }

        public Task<bool> AskReset(string message, string caption)
        {
            return Show(new MyMessageBoxViewModel(message, caption, MyMessageBoxViewModel.MessageType.Reset));
        }

        private async Task<bool> Show(MyMessageBoxViewModel vm)
        {
            await _windowManager.ShowDialogAsync(vm);
            return vm.IsOkPressed;
        }
    }

    // When the program was built: the assembly file's time.
    public class BuildDatetimeGetter : IBuildDatetimeGetter
    {
        public DateTime Get()
        {
            // Local time of the file's last write, so copying or touching the file changes the
            // result.
            return System.IO.File.GetLastWriteTime(typeof(BuildDatetimeGetter).Assembly.Location);
        }
    }
}
