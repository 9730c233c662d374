/*
 * Base for view models: OnPropertyChanged raises PropertyChanged with the given name and does
 * nothing while no handler is attached.
 */
using System.ComponentModel;

namespace InstallerUI.Infrastructure
{
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
