using System.ComponentModel;

namespace FiberizerWeb.ViewModels
{
    // A node whose place on the map shows an alert (an RTU port that failed).
    public interface IAlerted : INotifyPropertyChanged
    {
        /// <summary>
        /// Implementers raise PropertyChanged for this when it changes, which is why the interface
        /// extends INotifyPropertyChanged.
        /// </summary>
        bool ShowAlert { get; }
    }
}
