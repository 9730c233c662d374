/*
 * Holds one fiber's assignment to an ODF port, chosen from a port list that is fixed when the row
 * is constructed. Changing Target passes the old and new ports to the owning list, but only while
 * that list's CanReactOnTargetChange is true. After that it re-announces Target and CanReset.
 */
using Caliburn.Micro;
using FiberizerWeb.Abstract;
using System.Collections.Generic;
using System.Linq;

namespace FiberizerWeb.ViewModels
{
    public class OdfFiberToPortConnectionViewModel : PropertyChangedBase
    {
        private OdfPortViewModel _target;

        public FiberInfoViewModel Source { get; private set; }
        /// <summary>
        /// Set only in the constructor and never re-announced, so HasAvailableTargets reflects the
        /// list given at construction.
        /// </summary>
        public List<OdfPortViewModel> AvailableTargets { get; private set; }
        public IOdfFiberToPortConnectionList OdfFiberToPortConnectionList { get; private set; }

        public OdfFiberToPortConnectionViewModel(FiberInfoViewModel source, List<OdfPortViewModel> availableTargets, IOdfFiberToPortConnectionList odfFiberToPortConnectionList)
        {
            Source = source;
            AvailableTargets = availableTargets;
            OdfFiberToPortConnectionList = odfFiberToPortConnectionList;
        }

        public OdfPortViewModel Target
        {
            get { return _target; }
            set
            {
                if (_target == value) return;
                var oldTarget = _target;
                _target = value;
                if (OdfFiberToPortConnectionList.CanReactOnTargetChange)
                    OdfFiberToPortConnectionList.TargetPortChanging(this, oldTarget, value);
                NotifyOfPropertyChange(() => Target);
                NotifyOfPropertyChange(() => CanReset);
            }
        }

        public bool HasAvailableTargets { get { return AvailableTargets.Any(); } }

        public bool CanReset
        {
            get { return Target != null; }
        }

        public void Reset()
        {
            Target = null;
        }
    }
}
