/*
 * Holds the state of a dialog that picks one collection from Collections under a Header; OK stays
 * disabled from construction until a non-null SelectedCollection is set.
 */
using FiberizerWeb.ViewModels.MoveDialog;
using Caliburn.Micro;
using System.Linq.Expressions;

namespace FiberizerWeb.ViewModels.Dialogs
{
  public class MoveToDialogViewModel : Fiberizer.Common.ScreenDialogViewModel
  {
    private CheckableTagViewModel _selectedCollection;

    public string Header { get; set; }
    public CheckableTagViewModel[] Collections { get; set; }

    public CheckableTagViewModel SelectedCollection
    {
      get { return _selectedCollection; }
      set
      {
        if (Equals(value, _selectedCollection)) return;
        _selectedCollection = value;
        NotifyOfPropertyChange(() => SelectedCollection);
        // Setting the selection back to null disables OK again.
        CanOk = SelectedCollection != null;
      }
    }

    public MoveToDialogViewModel(string header)
    {
      CanOk = false;
      Header = header;
    }
  }

}
