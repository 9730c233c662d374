/*
 * Builds the rows of an ODF's fiber connection table as a list in which each entry pairs the
 * fiber-to-port and fiber-to-fiber items at the same index. Initialize resolves both lists from
 * Caliburn's IoC, initializes the port list with the ODF and the fiber list, and adds one row per
 * port-list item. UpdateFiberToFiberPart later refreshes only the fiber-to-fiber half of each row.
 * It must run after Initialize, and it does nothing while Initialize is still running.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using FiberizerWeb.Abstract;

namespace FiberizerWeb.ViewModels
{
    public class OdfFiberConnections : List<OdfFiberConnectionViewModel>
    {
        private readonly OdfViewModel _odfViewModel;

        private bool _isInitializing;

        public IOdfFiberToPortConnectionList OdfFiberToPortConnectionList { get; set; }
        public IOdfFiberToFiberConnectionList OdfFiberToFiberConnectionList { get; set; }

        public OdfFiberConnections(OdfViewModel odfViewModel)
        {
            _odfViewModel = odfViewModel;
        }

        /// <summary>
        /// Clears existing rows first, so calling it again rebuilds the table instead of appending.
        /// The fiber list must have at least as many items as the port list, or the index lookup
        /// throws.
        /// </summary>
        public OdfFiberConnections Initialize()
        {
            RunSafely(() =>
            {
                Clear();

                OdfFiberToPortConnectionList = IoC.Get<IOdfFiberToPortConnectionList>();
                OdfFiberToFiberConnectionList = IoC.Get<IOdfFiberToFiberConnectionList>();
                OdfFiberToPortConnectionList.Initialize(_odfViewModel, OdfFiberToFiberConnectionList);

                ForEach(index =>
                {
                    Add(new OdfFiberConnectionViewModel
                    {
                        FiberToPort = OdfFiberToPortConnectionList.Items[index],
                        FiberToFiber = OdfFiberToFiberConnectionList.Items[index]
                    });
                });
            });

            return this;
        }

        /// <summary>
        /// Takes the row count from the port list alone; both the fiber list and the rows are
        /// indexed with it.
        /// </summary>
        private void ForEach(Action<int> action)
        {
            var count = OdfFiberToPortConnectionList.Items.Count;
            for (var index = 0; index < count; index++)
            {
                action.Invoke(index);
            }
        }

        /// <summary>
        /// The finally block clears the flag even when the action throws, so a failed
        /// initialization does not block later updates.
        /// </summary>
        private void RunSafely(Action action)
        {
            try
            {
                _isInitializing = true;
                action.Invoke();
            }
            finally
            {
                _isInitializing = false;
            }
        }

        public void UpdateFiberToFiberPart()
        {
            if (_isInitializing)
            {
                return;
            }

            ForEach(index =>
            {
                this[index].FiberToFiber = OdfFiberToFiberConnectionList.Items[index];
            });
        }
    }
}
