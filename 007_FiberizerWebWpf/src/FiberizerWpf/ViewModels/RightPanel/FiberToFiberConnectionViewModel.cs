/*
 * Represents one source fiber and the fiber chosen as its connection target from a fixed list of
 * candidates. Changing Target passes the new and the previous target to an external tracker,
 * unless the tracker reports that it cannot react. Reset clears the target through the same
 * setter, so the tracker sees that change too.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using FiberizerWeb.Abstract;
using InventoryProj.Common.PCL.Models.Portable;

namespace FiberizerWeb.ViewModels
{
    public class FiberToFiberConnectionViewModel : PropertyChangedBase
    {
        FiberInfoViewModel _target;

        public FiberInfoViewModel Source { get; private set; }

        public List<FiberInfoViewModel> AvailableTargets { get; private set; }

        public IFiberToFiberConnectionTracker FiberToFiberConnectionTracker { get; private set; }

        public FiberToFiberConnectionViewModel(FiberInfoViewModel source, 
            List<FiberInfoViewModel> availableTargets,
            IFiberToFiberConnectionTracker fiberToFiberConnectionTracker)
        {
            Source = source;
            AvailableTargets = availableTargets;
            FiberToFiberConnectionTracker = fiberToFiberConnectionTracker;
        }

        public FiberInfoViewModel Target
        {
            get
            {
                return _target;
            }
            set
            {
                if (_target == value)
                    return;
                // The previous target is captured before it is overwritten so the tracker receives
                // both. When the tracker runs, _target already holds the new value, so anything it
                // reads from this view model shows the new target.
                var oldValue = _target;
                _target = value;
                if (FiberToFiberConnectionTracker.CanReactOnTargetChange)
                    FiberToFiberConnectionTracker.TargetFiberChanging(
                        newTarget: value,
                        oldTarget: oldValue,
                        fiberToFiberConnectionVm: this);
                NotifyOfPropertyChange(() => Target);
                NotifyOfPropertyChange(() => CanReset);
            }
        }

        public bool HasAvailableTargets => AvailableTargets.Any();

        /// <summary>
        /// By Caliburn.Micro convention this enables or disables the Reset action, which is why the
        /// Target setter also notifies CanReset.
        /// </summary>
        public bool CanReset => Target != null;

        public void Reset()
        {
            Target = null;
        }
    }
}
