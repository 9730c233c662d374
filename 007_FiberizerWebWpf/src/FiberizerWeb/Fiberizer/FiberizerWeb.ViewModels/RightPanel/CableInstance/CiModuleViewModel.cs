/*
 * A module node in the cable-instance tree. It holds a Module along with a test status and an
 * expansion state that notify the view when they change, and expansion starts collapsed.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using FiberizerWeb.FiberizerWebDataOperationsService;

namespace FiberizerWeb.ViewModels.RightPanel.CableInstance
{
    public class CiModuleViewModel : PropertyChangedBase, ICiTreeNode
    {
        public Module Module { get; set; }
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

        private bool _isExpanded;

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

        /// <summary>
        /// Not initialized here, so Children stays null until a caller assigns it.
        /// </summary>
        public IEnumerable<ICiTreeNode> Children { get; set; }
    }
}
