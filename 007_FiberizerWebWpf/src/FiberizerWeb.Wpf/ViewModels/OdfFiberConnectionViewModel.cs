/*
 * Pairs the fiber-to-port and fiber-to-fiber connection view models that belong to one row of an
 * ODF's fiber connection table. Each setter notifies only when a different instance is assigned.
 * OdfFiberConnections fills both parts by matching index and later replaces only FiberToFiber.
 */
using System.Linq.Expressions;
using Caliburn.Micro;

namespace FiberizerWeb.ViewModels
{
    public class OdfFiberConnectionViewModel : PropertyChangedBase
    {
        private OdfFiberToPortConnectionViewModel _fiberToPort;
        private OdfFiberToFiberConnectionViewModel _fiberToFiber;

        public OdfFiberToPortConnectionViewModel FiberToPort
        {
            get { return _fiberToPort; }
            set
            {
                if (_fiberToPort == value)
                {
                    return;
                }
                _fiberToPort = value;
                NotifyOfPropertyChange(() => FiberToPort);
            }
        }

        public OdfFiberToFiberConnectionViewModel FiberToFiber
        {
            get { return _fiberToFiber; }
            set
            {
                if (_fiberToFiber == value)
                {
                    return;
                }
                _fiberToFiber = value;
                NotifyOfPropertyChange(() => FiberToFiber);
            }
        }
    }
}
