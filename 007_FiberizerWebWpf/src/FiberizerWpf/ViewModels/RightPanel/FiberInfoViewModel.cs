/*
 * Describes one fiber of a cable for display. The cable view model, module and fiber index are
 * fixed at construction, and IsUsed is a mutable flag alongside them. The display name, colors and
 * key are computed on each read from the cable's currently selected cable type. They therefore
 * follow changes to that type but raise no notifications of their own.
 */
using System;
using Caliburn.Micro;
using FiberizerShared;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.Utils;
using InventoryProj.Common.PCL.Utils;

namespace FiberizerWeb.ViewModels
{
    public class FiberInfoViewModel : PropertyChangedBase
    {
        bool _isUsed;

        public string DisplayName
        {
            get
            {
                return OpticalCableViewModel.DisplayName + " : " + FiberModule.Id + " " + Fiber;
            }
        }

        public CableViewModel OpticalCableViewModel { get; private set; }

        public Module FiberModule { get; private set; }

        public int Fiber { get; private set; }

        public System.Nullable<System.Windows.Media.Color> FiberModuleColor
        {
            get
            {
                // Modules is indexed by the module's Id, so that Id must be a valid position in
                // the selected type's module list. In the same way, Fiber must be a valid position
                // in that module's Fibers for FiberColor.
                return OpticalCableViewModel.SelectedCableType.Modules[FiberModule.Id].Color.ToColor();
            }
        }

        public System.Nullable<System.Windows.Media.Color> FiberColor
        {
            get
            {
                return OpticalCableViewModel.SelectedCableType.Modules[FiberModule.Id].Fibers[Fiber].Color.ToColor();
            }
        }

        public FiberInfoViewModel(CableViewModel opticalCableVm, Module fiberModule, int fiber)
        {
            OpticalCableViewModel = opticalCableVm;
            FiberModule = fiberModule;
            Fiber = fiber;
        }

        public bool IsUsed
        {
            get
            {
                return _isUsed;
            }
            set
            {
                if (_isUsed == value)
                    return;
                _isUsed = value;
                NotifyOfPropertyChange(() => IsUsed);
            }
        }

        public string FiberKey => OpticalCableViewModel.Id.FiberKey(FiberModule.Id, Fiber);
    }
}
