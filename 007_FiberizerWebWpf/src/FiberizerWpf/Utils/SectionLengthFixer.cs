/*
 * Keeps fiber section lengths consistent around one connector in a list that alternates connectors
 * and fibers. Fix first resyncs the fiber parameters on both sides of the connector with its event
 * wavelengths. It then sets each section length as the distance between same-wavelength events of
 * neighbouring connectors.
 */
using FiberizerWeb.ViewModels.VScout;
using System.Collections.ObjectModel;
using System.Linq;

namespace FiberizerWeb.DocumentManagement.Documents.VScout
{
    internal struct SectionLengthFixer
    {
        public ObservableCollection<IVScoutElement> VScoutElements { get; set; }

        /// <summary>
        /// The elements at connectorIndex-1 and connectorIndex+1, when visited, are cast to fibers
        /// and throw if they are anything else. Each forward section becomes the gap to the next
        /// same-wavelength event, so events at 1.2 and 3.0 km give 1.8.
        /// </summary>
        internal void Fix(int connectorIndex)
        {
            if (connectorIndex > 0) FixFiberBeforeConnector(connectorIndex);
            if (connectorIndex < VScoutElements.Count - 2) FixFiberBeforeConnector(connectorIndex + 2);
            var connector = VScoutElements[connectorIndex] as VScoutConnectorViewModel;
            if (connector == null) return;
            foreach (var @event in connector.Events)
            {
                VScoutFiberParameterViewModel fiberParameter;
                var nextEvent = GetCorrespondingEventAfter(@event.Wavelength, connectorIndex + 1, out fiberParameter);
                if (fiberParameter != null) fiberParameter.SectionLength = nextEvent.Position - @event.Position;
            }
        }

        private void FixFiberBeforeConnector(int connectorIndex)
        {
            var connector = VScoutElements[connectorIndex] as VScoutConnectorViewModel;
            if (connector == null) return;
            var events = connector.Events;
            var fiberParameters = ((VScoutFiberViewModel)VScoutElements[connectorIndex - 1]).FiberParameters;
            // Drops parameters with no event of the same wavelength. Parameters 1310 and 1550
            // against events 1310 and 1625 leave only 1310. The index i advances only when nothing
            // was removed.
            for (var i = 0; i < fiberParameters.Count;)
            {
                var j = 0;
                for (; j < events.Count; j++)
                {
                    if (fiberParameters[i].Wavelength == events[j].Wavelength) break;
                }
                if (j == events.Count) fiberParameters.RemoveAt(i);
                else i++;
            }
            foreach (var @event in events)
            {
                var i = 0;
                for (; i < fiberParameters.Count; i++)
                {
                    if (@event.Wavelength == fiberParameters[i].Wavelength) break;
                }
                if (i == fiberParameters.Count)
                {
                    int j;
                    // Inserts before the first larger wavelength, keeping ascending order when the
                    // list was already sorted, so the example becomes 1310, 1625.
                    for (j = 0; j < fiberParameters.Count && fiberParameters[j].Wavelength < @event.Wavelength; j++) { }
                    fiberParameters.Insert(j, new VScoutFiberParameterViewModel { Wavelength = @event.Wavelength });
                }
            }
            foreach (var @event in events)
            {
                foreach (var fiberParameter in fiberParameters)
                {
                    if (@event.Wavelength == fiberParameter.Wavelength)
                    {
                        // Measured from the nearest earlier connector with this wavelength, or
                        // from 0 when there is none.
                        var prevEvent = GetCorrespondingEventBefore(@event.Wavelength, connectorIndex - 2);
                        fiberParameter.SectionLength = @event.Position - (prevEvent?.Position ?? 0);
                    }
                }
            }
        }

        /// <summary>
        /// Checks fibers every second element from startIndex. The first fiber with this wavelength
        /// whose following connector has a matching event wins; a fiber with the wavelength but no
        /// matching event after it is skipped. When nothing matches, both the event and the out
        /// parameter are null.
        /// </summary>
        private VScoutEventViewModel GetCorrespondingEventAfter(int wavelength, int startIndex, out VScoutFiberParameterViewModel outFiberParameter)
        {
            for (var i = startIndex; i < VScoutElements.Count; i += 2)
            {
                var fiberParameters = ((VScoutFiberViewModel)VScoutElements[i]).FiberParameters;
                if (fiberParameters != null)
                {
                    foreach (var fiberParameter in fiberParameters)
                    {
                        if (fiberParameter.Wavelength == wavelength)
                        {
                            var events = ((VScoutConnectorViewModel)VScoutElements[i + 1]).Events;
                            foreach (var @event in events)
                            {
                                if (@event.Wavelength == wavelength)
                                {
                                    outFiberParameter = fiberParameter;
                                    return @event;
                                }
                            }
                        }
                    }
                }
            }
            outFiberParameter = null;
            return null;
        }

        private VScoutEventViewModel GetCorrespondingEventBefore(int wavelength, int startIndex)
        {
            // Steps back two elements at a time and passes over anything that is not a
            // VScoutConnectorViewModel.
            for (var i = startIndex; i >= 0; i -= 2)
            {
                var connector = VScoutElements[i] as VScoutConnectorViewModel;
                if (connector != null)
                {
                    foreach (var @event in connector.Events)
                    {
                        if (@event.Wavelength == wavelength) return @event;
                    }
                }
            }
            return null;
        }
    }
}
