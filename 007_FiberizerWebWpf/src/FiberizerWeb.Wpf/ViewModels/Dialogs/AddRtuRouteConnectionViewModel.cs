/*
 * Collects a new link between a route and an RTU port: the user picks an RTU from the given list,
 * a port, an optional fiber number and a direction. Every setter of those fields reruns Validate,
 * which recomputes CanOk from the current state. GetResult turns the accepted values into an
 * ApiRtuRouteConnection. Name and InvertName are the route captions for both directions, built
 * from the two end names.
 */
using System.Collections.Generic;
using System.Linq;
using FiberizerApi.Shared.Models;
using Fiberizer.Common;

namespace FiberizerWeb.ViewModels.Dialogs
{
    public class AddRtuRouteConnectionViewModel : ScreenDialogViewModel
    {
        private bool _inverseDirection;
        private RtuViewModel _selectedRtu;
        private List<RtuViewModel> _rtus;
        private int? _rtuPort;
        private int? _fiberNumber;
        public List<RtuViewModel> Rtus
        {
            get { return _rtus; }
            set
            {
                // Equals on lists compares references, so assigning the same list instance is
                // ignored.
                if (Equals(value, _rtus)) return;
                _rtus = value;
                NotifyOfPropertyChange(() => Rtus);
            }
        }

        public RtuViewModel SelectedRtu
        {
            get { return _selectedRtu; }
            set
            {
                if (Equals(value, _selectedRtu)) return;
                _selectedRtu = value;
                NotifyOfPropertyChange(() => SelectedRtu);
                // Revalidates because whether the port is taken depends on the selected RTU's
                // connections.
                Validate();
            }
        }
        public int? RtuPort 
        {
            get { return _rtuPort; }
            set
            {
                if (value == _rtuPort) return;
                _rtuPort = value;
                NotifyOfPropertyChange(() => RtuPort);
                Validate();
            }
        }

        public bool InverseDirection
        {
            get { return _inverseDirection; }
            set
            {
                if (value.Equals(_inverseDirection))
                {
                    return;
                }
                _inverseDirection = value;
                NotifyOfPropertyChange(() => InverseDirection);
                // Direction does not affect the outcome of Validate, but Validate is rerun anyway.
                Validate();
            }
        }

        public int? FiberNumber
        {
            get { return _fiberNumber; }
            set
            {
                if (value == _fiberNumber)
                {
                    return;
                }
                _fiberNumber = value;
                NotifyOfPropertyChange(() => FiberNumber);
                Validate();
            }
        }

        public string Name { get; set; }

        public string InvertName { get; set; }

        /// <summary>
        /// Preselects the first RTU when the list has any. With names "A" and "B", Name becomes
        /// "A-B" and InvertName "B-A". CanOk ends false after Validate because RtuPort starts as
        /// null.
        /// </summary>
        public AddRtuRouteConnectionViewModel(List<RtuViewModel> rtus, string nameA, string nameB)
        {
            Rtus = rtus;
            if (rtus != null && rtus.Count > 0)
            {
                SelectedRtu = Rtus.First();
            }

            Name = $"{nameA}-{nameB}";
            InvertName = $"{nameB}-{nameA}";

            Validate();
        }

        /// <summary>
        /// OK is allowed only when an RTU is selected, the port is from 1 to 99 and not already
        /// used by that RTU's connections, and the fiber number is empty or positive.
        /// </summary>
        private void Validate()
        {
            if (SelectedRtu == null || !IsRtuPortValid(RtuPort)
                || IsRtuPortBusy(RtuPort) || !IsFiberNumberValid(FiberNumber))
            {
                CanOk = false;
            }
            else
            {
                CanOk = true;
            }
        }

        public static bool IsRtuPortValid(int? rtuPort)
        {
            if (!rtuPort.HasValue)
            {
                return false;
            }
            if (rtuPort <= 0)
            {
                return false;
            }
            if (rtuPort >= 100)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// An empty fiber number is allowed; only zero or negative numbers fail.
        /// </summary>
        private bool IsFiberNumberValid(int? fiberNumber)
        {
            if (!fiberNumber.HasValue)
            {
                return true;
            }
            if (fiberNumber <= 0)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Without a port, an RTU or a connection list there is nothing to clash with, so the port
        /// counts as free.
        /// </summary>
        public bool IsRtuPortBusy(int? rtuPort)
        {
            if (!rtuPort.HasValue || SelectedRtu == null || SelectedRtu.Model.Connections == null)
            {
                return false;
            }
            return SelectedRtu.Model.Connections.Any(x => x.PortNumber == rtuPort);
        }

        /// <summary>
        /// Reads SelectedRtu and RtuPort.Value without checks, so it must only be called in a state
        /// that Validate accepted; a null port would throw InvalidOperationException.
        /// </summary>
        public ApiRtuRouteConnection GetResult()
        {
            return new ApiRtuRouteConnection
            {
                RtuId = SelectedRtu.Model.Id,
                PortNumber = RtuPort.Value,
                FiberNumber = FiberNumber,
                InverseDirection = InverseDirection,
            };
        }
        /// <summary>
        /// A null FiberNumber makes the lifted comparison null &lt;= 0 false, so null counts as
        /// valid here too, matching IsFiberNumberValid.
        /// </summary>
        public bool FiberNumberIsValid()
        {
            if (FiberNumber <= 0)
            {
                return false;
            }
            return true;
        }
    }
}
