/*
 * Lets the user choose what to do with unsaved changes. Every button records its choice in Result
 * and then closes through Cancel, so callers must read Result, which is Cancel by default, rather
 * than the dialog's own outcome.
 */
using Fiberizer.Common;

namespace FiberizerWeb.ViewModels.Dialogs
{
    public class SaveOrDiscardViewModel : ScreenDialogViewModel
    {
        public enum Action
        {
            Cancel,
            Save,
            SaveAs,
            DiscardChanges
        }

        public Action Result { get; private set; }

        public bool EnableSaveAs { get; private set; }

        public SaveOrDiscardViewModel(bool enableSaveAs = false)
        {
            EnableSaveAs = enableSaveAs;
        }

        public void NoAction()
        {
            Result = Action.Cancel;
            Cancel();
        }

        public void Save()
        {
            Result = Action.Save;
            Cancel();
        }

        public void SaveAs()
        {
            Result = Action.SaveAs;
            Cancel();
        }

        public void DiscardChanges()
        {
            Result = Action.DiscardChanges;
            Cancel();
        }
    }
}
