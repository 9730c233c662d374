/*
 * Name-entry dialog for renaming that starts with the old name and treats it, unchanged, as not
 * acceptable.
 */
using Languages;

namespace FiberizerWeb.ViewModels.Dialogs
{
  public class RenameDialogViewModel : NameActionDialogViewModel
  {
    public string Header { get; set; }
    public string OkText { get; set; }
    public string OldName { get; set; }

    public RenameDialogViewModel(string header, string oldName)
    {
      Header = header;
      OldName = oldName;
      Name = OldName;
      OkText = Strings.IDS_Rename;

      AddNameChangedRule(new NameChangedRule
      {
        OldName = oldName
      });
    }

    public override NameActionDialogViewModel Initialize()
    {
      // Name was set before the changed rule was added, so OK is disabled here until the user
      // edits the name.
      CanOk = false;

      return base.Initialize();
    }
  }
}
