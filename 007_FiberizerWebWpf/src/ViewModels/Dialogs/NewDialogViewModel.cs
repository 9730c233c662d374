/*
 * Name-entry dialog for creating an item, with Create as the OK text.
 */
using Languages;

namespace FiberizerWeb.ViewModels.Dialogs
{
  public class NewDialogViewModel : NameActionDialogViewModel
  {
    public string Header { get; set; }
    public string OkText { get; set; }

    public NewDialogViewModel(string header)
    {
      Header = header;
      OkText = Strings.IDS_Create;
    }

    public NewDialogViewModel(string header, string initialName) : this(header)
    {
      // Setting Name runs Validate, so OK reflects the initial name.
      Name = initialName;
    }
  }
}
