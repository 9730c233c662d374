/*
 * Holds one row of the fiber-to-fiber list: a source fiber, the fibers it may be paired with, and
 * the chosen target and connector. The Target and Connector setters store the new value first.
 * Then, when the owning list allows it, they pass the change to that list, which updates the
 * model. Only after that do they raise change notifications.
 */
using Caliburn.Micro;
using FiberizerWeb.Abstract;
using System.Collections.Generic;
using System.Linq;

namespace FiberizerWeb.ViewModels
{
    public class OdfFiberToFiberConnectionViewModel : PropertyChangedBase
    {
        private List<string> _availableConnectors;
        private string _connector;
        private OdfFiberPortInfoViewModel _target;
        private List<OdfFiberPortInfoViewModel> _availableTargets;

        public OdfFiberToPortConnectionViewModel OdfFiberToPortConnection { get; private set; }
        public IOdfFiberToFiberConnectionList OdfFiberToFiberConnectionList { get; private set; }

        public OdfFiberToFiberConnectionViewModel(OdfFiberToPortConnectionViewModel odfFiberToPortConnection, List<OdfFiberPortInfoViewModel> availableTargets, IOdfFiberToFiberConnectionList odfFiberToFiberConnectionList)
        {
            OdfFiberToPortConnection = odfFiberToPortConnection;
            AvailableTargets = availableTargets;
            OdfFiberToFiberConnectionList = odfFiberToFiberConnectionList;
        }

        public List<string> AvailableConnectors
        {
            get { return _availableConnectors; }
            set
            {
                if (_availableConnectors == value) return;
                _availableConnectors = value;
                NotifyOfPropertyChange(() => AvailableConnectors);
            }
        }

        public string Connector
        {
            get { return _connector; }
            set
            {
                if (_connector == value) return;
                _connector = value;
                // The list handler runs before the notification, so by the time bindings refresh,
                // the list has already rewritten this row.
                if (OdfFiberToFiberConnectionList.CanReactOnTargetChange)
                    OdfFiberToFiberConnectionList.TargetConnectorChanging(this, value);
                NotifyOfPropertyChange(() => Connector);
            }
        }

        public OdfFiberPortInfoViewModel Target
        {
            get { return _target; }
            set
            {
                if (_target == value) return;
                // The previous target is captured before it is overwritten, so the list knows
                // which existing pairing to break.
                var oldTarget = _target;
                _target = value;
                if (OdfFiberToFiberConnectionList.CanReactOnTargetChange)
                    OdfFiberToFiberConnectionList.TargetFiberChanging(this, oldTarget, value);
                NotifyOfPropertyChange(() => Target);
                // CanReset depends on Target, so it is re-announced whenever Target changes.
                NotifyOfPropertyChange(() => CanReset);
            }
        }

        public List<OdfFiberPortInfoViewModel> AvailableTargets
        {
            get { return _availableTargets; }
            set
            {
                if (_availableTargets == value) return;
                _availableTargets = value;
                NotifyOfPropertyChange(() => AvailableTargets);
                NotifyOfPropertyChange(() => HasAvailableTargets);
            }
        }

        /// <summary>
        /// Throws if AvailableTargets is null.
        /// </summary>
        public bool HasAvailableTargets { get { return AvailableTargets.Any(); } }

        public bool CanReset
        {
            get { return Target != null; }
        }

        /// <summary>
        /// Goes through the Target setter, so when reacting is enabled, clearing the target also
        /// removes the pairing from the model.
        /// </summary>
        public void Reset()
        {
            Target = null;
        }
    }
}
