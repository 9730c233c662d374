/*
 * Wraps a port model with an IsUsed flag that raises a change notification only when the value
 * actually changes.
 */
using Caliburn.Micro;
using InventoryProj.Common.PCL.Models;

namespace FiberizerWeb.ViewModels
{
    public class OdfPortViewModel : PropertyChangedBase
    {
        private bool _isUsed;

        public Port Port { get; private set; }
        public bool IsUsed
        {
            get { return _isUsed; }
            set
            {
                if (_isUsed == value) return;
                _isUsed = value;
                NotifyOfPropertyChange(() => IsUsed);
            }
        }

        public OdfPortViewModel(Port port)
        {
            Port = port;
        }
    }
}
