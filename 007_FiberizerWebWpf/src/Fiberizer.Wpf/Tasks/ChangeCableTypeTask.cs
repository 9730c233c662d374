/*
 * Switches a cable to a new CableType and first breaks connections that would point at modules or
 * fibers the new type no longer has. Callers call Initialize, then NarrowInfluenceTo to collect
 * the closures and ODFs touched by the cable, then Run. The actual removal is delegated to the
 * closure and ODF breaking tasks resolved from IoC.
 */
using Caliburn.Micro;
using FiberizerWeb.Abstract;
using FiberizerWeb.FiberizerWebDataOperationsService;
using InventoryProj.Common.PCL.Models.v2;
using InventoryProj.Common.PCL.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FiberizerWeb.Tasks
{
    public class ChangeCableTypeTask : IChangeCableTypeTask
    {
        private Cable _cable;
        private CableType _newCableType;
        private int _newModuleCount;
        private int _newFiberCount;
        private int _oldModuleCount;
        private int _oldFiberCount;

        public List<Closure> AffectedClosures { get; set; }

        public List<Odf> AffectedOdfs { get; set; }

        public IChangeCableTypeTask Initialize(Cable cable)
        {
            _cable = cable;
            return this;
        }

        public IChangeCableTypeTask NarrowInfluenceTo(List<Location> locations)
        {
            var cableId = _cable.Id;
            // Selects closures whose cable list contains this cable.
            AffectedClosures = locations.SelectMany(x => x.Closures.Values).Where(x => x.Cables.Contains(cableId)).ToList();
            // Includes ODFs that terminate this cable and ODFs holding any splice to one of its
            // fibers.
            AffectedOdfs = locations.SelectMany(x => x.Odfs.Values).Where(x => x.Cable == cableId || x.FiberToFiberConnections.Values.Any(y => y.FiberKey.CableId() == cableId)).ToList();
            return this;
        }

        public void Run(CableType newCableType)
        {
            _newCableType = newCableType;
            _newModuleCount = _newCableType.Modules.Count;
            // Fiber counts are read from the first module only, so both the old and new cables
            // need at least one module.
            _newFiberCount = _newCableType.Modules[0].Fibers.Count;
            _oldModuleCount = _cable.Modules.Count;
            _oldFiberCount = _cable.Modules[0].Fibers.Count;
            // Growing or equal sizes keep every index valid, so nothing is broken. Any decrease
            // goes to the breaking step.
            if (!CableIsExpanding())
            {
                var closureTask = IoC.Get<IBreakClosureConnectionsTask>().ForCableId(_cable.Id).ForClosures(AffectedClosures);
                var odfTask = IoC.Get<IBreakOdfConnectionsTask>().ForCableId(_cable.Id).ForOdfs(AffectedOdfs);
                BreakConnections( 
                    x => 
                    {
                        closureTask.RunForModule(x);
                        odfTask.RunForModule(x);
                    },
                    x =>
                    {
                        closureTask.RunForFiber(x);
                        odfTask.RunForFiber(x);
                    });
            }
            // Runs only after the breaking step, so connections are removed while the old layout
            // is still in place.
            _cable.Initialize(newCableType);
        }

        /// <summary>
        /// Example: going from 4×12 to 6×8 is not expanding, because the fiber count drops.
        /// </summary>
        private bool CableIsExpanding()
        {
            if (_newModuleCount < _oldModuleCount)
                return false;

            return _oldFiberCount <= _newFiberCount;
        }
        /// <summary>
        /// Example: going from 4 modules of 12 fibers to 2 modules of 8 fibers breaks modules 2 and
        /// 3, then fibers 8 through 11 in every module.
        /// </summary>
        private void BreakConnections(Action<int> breakConnectionsForModule, Action<int> breakConnectionsForFiber)
        {
            if (_newModuleCount < _oldModuleCount)
                for (int i = _newModuleCount; i < _oldModuleCount; i++)
                    breakConnectionsForModule(i);

            if (_newFiberCount < _oldFiberCount)
                for (int i = _newFiberCount; i < _oldFiberCount; i++)
                    breakConnectionsForFiber(i);
        }
    }
}
