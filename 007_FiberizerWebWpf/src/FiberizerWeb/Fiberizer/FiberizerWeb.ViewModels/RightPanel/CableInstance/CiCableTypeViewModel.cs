/*
 * A cable-type node in the cable-instance tree. It holds the cable type and length, a test status
 * and an expansion state that notify the view when they change, and child nodes supplied from
 * outside. Refreshing is handed to a function that the parent provides.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using FiberizerWeb.FiberizerWebDataOperationsService;

namespace FiberizerWeb.ViewModels.RightPanel.CableInstance
{
    public class CiCableTypeViewModel : PropertyChangedBase, ICiTreeNode
    {
        public CableType CableType { get; set; }
        public double CableLength { get; set; }
        /// <summary>
        /// GetRefreshedCableInstanceParametersAsync awaits this delegate directly, so it must be
        /// set first; if it is null, that call throws NullReferenceException.
        /// </summary>
        public Func<Task> ParentRefreshFunc { get; set; }

        private CiTestStatus _ciTestStatus;

        public CiTestStatus CiTestStatus
        {
            get { return _ciTestStatus; }
            set
            {
                if (_ciTestStatus == value)
                    return;
                _ciTestStatus = value;
                NotifyOfPropertyChange(() => CiTestStatus);
            }
        }

        /// <summary>
        /// Starts true, so the cable-type level opens with its children visible.
        /// </summary>
        private bool _isExpanded = true;

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded == value)
                    return;
                _isExpanded = value;
                NotifyOfPropertyChange(() => IsExpanded);
            }
        }

        public IEnumerable<ICiTreeNode> Children { get; set; }

        public async Task GetRefreshedCableInstanceParametersAsync()
        {
            await ParentRefreshFunc();
        }
    }
}
