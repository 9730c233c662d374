/*
 * Adds an observable, replaceable collection of TEvent events to the connector contract.
 */
using System.Collections.ObjectModel;

namespace FiberizerWeb.DocumentManagement.Documents.VScout
{
    public interface IVScoutOrdinaryConnector<TEvent> : IVScoutConnector
    {
        ObservableCollection<TEvent> Events { get; set; }
    }
}
