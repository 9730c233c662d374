/*
 * Applies an incoming RTU status message to the instrument tree. The message is validated first,
 * and the matching RTU is found among the collections panel's instruments by its full name. Its
 * port states are then updated, and each port connected to a route passes its status on to that
 * route.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using Fiberizer.Common;
using FiberizerApi.Shared.Models;

namespace FiberizerWeb.ViewModels
{
    public class RtuStatusReceiver
    {
        #region Fields

        /// <summary>
        /// Resolved once when the receiver is created, so the panel must already be registered in
        /// the container.
        /// </summary>
        private readonly CollectionsPanelViewModel _collectionsPanel = IoC.Get<CollectionsPanelViewModel>();

        #endregion

        // ReSharper disable once InconsistentNaming
        // ReSharper disable UnusedMember.Global
        public void OnSetRtuStatus(ApiRtuStatus rtuStatus)
        // ReSharper restore UnusedMember.Global
        // ReSharper restore InconsistentNaming
        {
            if (!ValidateRtuStatus(rtuStatus))
                return;

            var rtu = FindRtu(rtuStatus.MainframeId, rtuStatus.OpticalModuleSerialNumber);

            // An unknown RTU is ignored without error.
            if (rtu?.Model.Ports != null)
                rtu.SetPortsStatus(rtuStatus.Ports);

            if (rtu?.Model.Connections != null)
            {
                foreach (var portStatus in rtuStatus.Ports)
                {
                    // SingleOrDefault throws if two connections share a port number; ports with no
                    // connection are skipped.
                    var connection = rtu.Model.Connections.SingleOrDefault(x => x.PortNumber == portStatus.Port);
                    // ReSharper disable once PossibleNullReferenceException
                    // ReSharper disable once ConditionIsAlwaysTrueOrFalse
                    if(connection != null)
                        _collectionsPanel.GetRoute(connection.RouteId)?.SetRtuStatus(connection.RouteId, portStatus, true);
                }
            }
        }

        private static bool ValidateRtuStatus(ApiRtuStatus rtuStatus)
        {
            if (rtuStatus == null)
                return false;
            if (rtuStatus.OpticalModuleSerialNumber.IsNullOrEmpty() || rtuStatus.MainframeId.IsNullOrEmpty())
                return false;
            if (rtuStatus.Ports.IsNullOrEmpty())
                return false;
            // One invalid port rejects the whole message, including its valid ports.
            foreach (var port in rtuStatus.Ports)
            {
                if (string.IsNullOrEmpty(port.Status))
                    return false;
                if (port.Port < 1)
                    return false;
            }
            return true;
        }

        private RtuViewModel FindRtu(string mainframeId, string opticalModuleSerialNumber)
        {
            var otdrCollection = _collectionsPanel.MyInstruments.Childs;
            var otdrName = OtdrEx.FullName(mainframeId, opticalModuleSerialNumber);
            // Name comparison ignores case, and more than one match throws.
            return otdrCollection.OfType<RtuViewModel>().SingleOrDefault(x => string.Equals(x.Model.Name, otdrName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
