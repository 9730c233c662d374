/*
 * Backs the files-in-use dialog, which shows a caption and a list of file names. Its Retry, Ignore
 * and Exit commands record a Result and then close the window. All three set DialogResult to true,
 * so a caller tells the choice apart by reading Result after ShowDialog returns, not by the
 * dialog's return value.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using InstallerUI.Infrastructure;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUI.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class FilesInUseViewModel : NotifyPropertyChangedBase
    {
        #region Properties
        public DelegateCommand RetryCommand { get; private set; }
        public DelegateCommand IgnoreCommand { get; private set; }
        public DelegateCommand ExitCommand { get; private set; }
        private string _caption;
        public string Caption
        {
            get { return _caption; }
            set
            {
                if (_caption == value) return;
                _caption = value;
                OnPropertyChanged("Caption");
            }
        }
        private List<string> _files;
        public List<string> Files
        {
            get { return _files; }
            set
            {
                // The list is compared by reference, so adding to or removing from the same list
                // raises no change notification.
                if (_files == value) return;
                _files = value;
                OnPropertyChanged("Files");
            }
        }
        /// <summary>
        /// Starts as Ok, so a window closed by any means other than the three commands reads the
        /// same as Ignore.
        /// </summary>
        public Result Result { get; private set; } = Result.Ok;
        #endregion

        #region Constructors
        public FilesInUseViewModel()
        {
            RetryCommand = new DelegateCommand(window =>
            {
                Result = Result.Retry;
                CloseWindow(window);
            }, _ => true);
            IgnoreCommand = new DelegateCommand(window =>
            {
                Result = Result.Ok;
                CloseWindow(window);
            }, _ => true);
            ExitCommand = new DelegateCommand(window =>
            {
                Result = Result.Cancel;
                CloseWindow(window);
            }, _ => true);
        }
        #endregion

        #region Methods
        private static void CloseWindow(object window)
        {
            var realWindow = window as Window;
            // A parameter that is not a Window is ignored.
            if (realWindow == null) return;
            realWindow.DialogResult = true;
            realWindow.Close();
        }
        #endregion
    }
}
