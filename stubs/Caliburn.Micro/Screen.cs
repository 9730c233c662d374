// Stands in for Caliburn.Micro's Screen and IDeactivate: a view model with a display name that the window
// manager activates, attaches its view to and closes when it deactivates itself with close = true; View.Model
// attaches the view it shows the screen in.
using System;

namespace Caliburn.Micro
{
    public interface IDeactivate
    {
        void Deactivate(bool close);
    }

    public class Screen : PropertyChangedBase, IDeactivate
    {
        private string _displayName;
        private bool _isActive;

        public Screen()
        {
            _displayName = GetType().FullName;
        }

        public virtual string DisplayName
        {
            get => _displayName;
            set
            {
                _displayName = value;
                NotifyOfPropertyChange(() => DisplayName);
            }
        }

        // Raised after deactivation with the close flag; the window manager closes the view's window on true.
        internal event Action<bool> Deactivated;

        // Called by the window manager when it shows the view model in a window.
        internal void AttachViewAndActivate(object view, object context)
        {
            OnViewAttached(view, context);
            // Activation in this stub only sets the flag, while Caliburn's Screen also runs
            // OnInitialize and OnActivate.
            _isActive = true;
        }

        // Called by View.Model when it shows the view model's view as content.
        internal void AttachView(object view, object context)
        {
            OnViewAttached(view, context);
        }

        protected virtual void OnViewAttached(object view, object context)
        {
        }

        protected virtual void OnDeactivate(bool close)
        {
        }

        void IDeactivate.Deactivate(bool close)
        {
            if (!_isActive)
                return;
            _isActive = false;
            OnDeactivate(close);
            Deactivated?.Invoke(close);
        }
    }
}
