/*
 * Dialog view model whose constructor fills the texts, icon and OK button style from the message
 * type, using localized strings and styles from the application resources. OK and Cancel handling
 * are inherited from ScreenDialogViewModel.
 */
using Languages;
using System.Windows;

namespace Fiberizer.Common
{
    public class MyMessageBoxViewModel : ScreenDialogViewModel
    {
        #region Enums

        public enum MessageType
        {
            Question,
            Delete,
            Error,
            Reset,
            Warning,
            /// <summary>
            /// OneButton is an alias for Warning with the same value, so it takes the Warning
            /// branch and shows one Close button.
            /// </summary>
            OneButton = Warning,
        }

        #endregion

        #region Fields

        private bool _isChecked;

        #endregion

        #region Properties

        public string Message { get; set; }

        public string Caption { get; set; }

        public string ContactUsUrl { get; set; }

        public string ContactUsText { get; set; }

        public bool ShowCancelButton { get; set; }

        public string CancelButtonText { get; set; }

        public string OkButtonText { get; set; }

        public object ImageSource { get; set; }

        public object OkButtonStyle { get; set; }

        public string Note { get; set; }

        public string CheckBoxNote { get; set; }

        /// <summary>
        /// The equality check keeps a change notification from being raised when the value is
        /// unchanged.
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (value.Equals(_isChecked))
                {
                    return;
                }
                _isChecked = value;
                NotifyOfPropertyChange(nameof(IsChecked));
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// CanOk and ShowCancelButton start as true, and the switch may then change them.
        /// useAnotherContactUsText picks the download text instead of the contact-us text for the
        /// link.
        /// </summary>
        public MyMessageBoxViewModel(string message, string caption, MessageType messageType, string note = null, string contactUsUrl = null, bool useAnotherContactUsText = false)
        {
            Message = message;
            Caption = caption;
            CanOk = true;
            ContactUsUrl = contactUsUrl;
            ContactUsText = useAnotherContactUsText ? Languages.Strings.IDS_Download : Languages.Strings.IDS_Contact_us;
            ShowCancelButton = true;
            Note = note;

            switch (messageType)
            {
                // Delete and Reset share the warning icon and the delete button style, and differ
                // only in the OK text.
                case MessageType.Delete:
                    ImageSource = ImageUriHelper.FiberizerCommon("Images/warning.png");
                    CancelButtonText = Strings.IDS_Cancel;
                    OkButtonText = Strings.IDS_Delete;
                    OkButtonStyle = Application.Current.Resources["DialogDeleteButtonStyle"];
                    break;
                case MessageType.Reset:
                    ImageSource = ImageUriHelper.FiberizerCommon("Images/warning.png");
                    CancelButtonText = Strings.IDS_Cancel;
                    OkButtonText = Strings.IDS_Reset;
                    OkButtonStyle = Application.Current.Resources["DialogDeleteButtonStyle"];
                    break;
                // Error and Warning hide Cancel, leave CancelButtonText null, and show a single
                // Close button with the cancel style.
                case MessageType.Error:
                    ShowCancelButton = false;
                    ImageSource = ImageUriHelper.FiberizerCommon("Images/error.png");
                    OkButtonText = Strings.IDS_Close;
                    OkButtonStyle = Application.Current.Resources["DialogCancelButtonStyle"];
                    break;
                case MessageType.Warning:
                    {
                        ShowCancelButton = false;
                        ImageSource = ImageUriHelper.FiberizerCommon("Images/warning.png");
                        OkButtonText = Strings.IDS_Close;
                        OkButtonStyle = Application.Current.Resources["DialogCancelButtonStyle"];
                        break;
                    }
                // Question maps Yes to OK and No to Cancel.
                case MessageType.Question:
                    ImageSource = ImageUriHelper.FiberizerCommon("Images/question.png");
                    CancelButtonText = Strings.IDS_No;
                    OkButtonText = Strings.IDS_Yes;
                    OkButtonStyle = Application.Current.Resources["DialogOkButtonStyle"];
                    break;
            }
        }

        #endregion
    }
}
