/*
 * Models a connection endpoint owned by a component, keeping each link two-way: setting one side
 * updates its partner and detaches earlier partners.
 */
using System;

namespace TraceGen
{
    public class Port
    {
        private Port _connectedTo;

        internal Port(IComponent component)
        {
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }

            Component = component;
        }

        public IComponent Component { get; private set; }

        public Port ConnectedTo
        {
            get { return _connectedTo; }
            set
            {
                // Besides skipping no-op sets, this ends the mutual recursion when the partner
                // sets back to this port.
                if (value == _connectedTo)
                {
                    return;
                }
                if (value == this)
                {
                    throw new ArgumentException("Cannot connect to self");
                }
                if (value != null && value.Component == Component)
                {
                    throw new ArgumentException("Cannot connect to a port of the same component");
                }
                if (_connectedTo != null)
                {
                    // Writes the field directly, clearing the old partner without re-entering its
                    // setter.
                    _connectedTo._connectedTo = null;
                }
                // Assigned first so the partner's reciprocal set sees an equal value and returns.
                _connectedTo = value;
                if (_connectedTo != null)
                {
                    _connectedTo.ConnectedTo = this;
                }
            }
        }
    }
}
