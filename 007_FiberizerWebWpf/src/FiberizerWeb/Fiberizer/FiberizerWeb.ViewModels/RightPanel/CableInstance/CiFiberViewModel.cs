/*
 * A fiber node in the cable-instance tree. Initialize rebuilds the children as one measurement
 * node per wavelength in the given dictionary and then rolls their statuses up into this node's
 * status. GenerateSorAsync looks up the file currently selected in the files panel and asks it to
 * generate a SOR for this fiber. Nothing happens if the selected file is not a cable-instance
 * file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.LorvarelService;
using FiberizerWeb.ViewModels.Files;
using FiberizerApi.Shared.Models;

namespace FiberizerWeb.ViewModels.RightPanel.CableInstance
{
    public class CiFiberViewModel : PropertyChangedBase, ICiTreeNode
    {
        public string FiberKey { get; set; }
        public ApiFiberType ProtoFiber { get; set; }
        public Fiber Fiber { get; set; }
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
            set
            {
                if (_isExpanded == value)
                    return;
                _isExpanded = value;
                NotifyOfPropertyChange(() => IsExpanded);
            }
            get { return _isExpanded; }
        }

        private bool _isNextMeasuredFiber;

        public bool IsNextMeasuredFiber
        {
            set
            {
                if (_isNextMeasuredFiber == value)
                    return;
                _isNextMeasuredFiber = value;
                NotifyOfPropertyChange(() => IsNextMeasuredFiber);
            }
            get { return _isNextMeasuredFiber; }
        }

        public IEnumerable<ICiTreeNode> Children { get; set; }

        public CiFiberViewModel()
        {
            // Initialize casts Children back to ObservableCollection, so assigning any other
            // IEnumerable through the setter would make that cast throw InvalidCastException.
            Children = new ObservableCollection<ICiTreeNode>();
        }

        public async Task GenerateSorAsync(bool clearCache = false)
        {
            // This resolves at call time, so the work targets whichever file is selected at that
            // moment. The `as` cast gives null for any other file type.
            CableInstanceFileViewModel ciFileVm =
                (IoC.Get<FilesPanelViewModel>().SelectedFile as CableInstanceFileViewModel);
            if (ciFileVm != null)
            {
                // The file view model receives a delegate that returns this node, not the node
                // itself, and clearCache is passed along unchanged.
                await ciFileVm.GenerateSorWrapperAsync(() => this, clearCache);
            }
        }

        /// <summary>
        /// Takes no arguments and generates with clearCache left false.
        /// </summary>
        public async Task GenerateSorMessageHandler()
        {
            await GenerateSorAsync();
        }

        public CiFiberViewModel Initialize(Dictionary<double, WavelengthMeasurement> wavelengthMeasurements)
        {
            ObservableCollection<ICiTreeNode> childrenCollection = (ObservableCollection<ICiTreeNode>)Children;
            // Removes items from a snapshot copy, because removing items while iterating the live
            // collection would throw. Each removal raises its own collection-change notification.
            childrenCollection.ToList().ForEach(x => childrenCollection.Remove(x));
            if (wavelengthMeasurements != null)
            {
                foreach (var kvp in wavelengthMeasurements)
                {
                    // Children follow the dictionary's enumeration order. The child's Initialize
                    // returns the child itself, so it can be built and added in one expression.
                    childrenCollection.Add(new CiFiberWavelengthMeasurementViewModel { Wavelength = kvp.Key, WavelengthMeasurement = kvp.Value }.Initialize());
                }
            }
            // No measurements gives NoTest. Statuses Ok and Ok give Ok. Ok and NotOk give NotOk.
            CiTestStatus = !Children.Any()
                ? CiTestStatus.NoTest
                : Children.All(x => x.CiTestStatus == CiTestStatus.Ok) ? CiTestStatus.Ok : CiTestStatus.NotOk;
            return this;
        }
    }
}
