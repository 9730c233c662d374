/*
 * Shows a link for the user to copy, with a hint that changes once Copy has put the link on the
 * clipboard.
 */
using System.Security;
using System.Windows;
using Fiberizer.Common;
using Languages;

namespace FiberizerWeb.ViewModels.Dialogs
{
    public class CopyLinkDialogViewModel : ScreenDialogViewModel
    {
        private string _hintString;
        public CopyLinkDialogViewModel(string link)
        {
            Link = link;
            // OK is available at once, and nothing here disables it.
            CanOk = true;
            HintString = Strings.IDS_Please_use_ctrlc_to_copy_the_link;
        }

        public string Link { get; private set; }

        public void Copy()
        {
            try
            {
                Clipboard.SetText(Link);
                HintString = Strings.IDS_Link_is_in_your_clipboard;
            }
            catch (SecurityException)
            {
                // If clipboard access is refused, the hint keeps asking for Ctrl+C.
                return;
            }
            
        }

        public string HintString
        {
            get => _hintString;
            set
            {
                if (value == _hintString)
                    return;
                _hintString = value;
                NotifyOfPropertyChange(() => HintString);
            }
        }

    }
}
