using System;
using System.Collections.Generic;
using System.Linq;

namespace TraceGen.Utils
{
    public static class NetworkBuilder
    {
        /// <summary>
        /// Connects components in <paramref name="components"/> sequentially, e.g. first output port
        /// of the first component in the list to the first input port of the second component in the list and so on.
        /// </summary>
        /// <param name="components">Components to connect. Must have at least one input and at least one output port</param>
        /// <returns>The head component of the newly created chain</returns>
        public static IComponent ConnectSequentially(IList<IComponent> components)
        {
            for (int i = 0; i < components.Count - 1; ++i)
            {
                GetOutputPort(components[i]).ConnectedTo = GetInputPort(components[i + 1]);
            }
            return components.FirstOrDefault();
        }

        private static Port GetInputPort(IComponent component)
        {
            AssertHasPorts(component);

            return component.Ports[0];
        }

        private static Port GetOutputPort(IComponent component)
        {
            AssertHasPorts(component);

            return component.Ports[component.Ports.Count > 1 ? 1 : 0];
        }

        private static void AssertHasPorts(IComponent component)
        {
            if (component.Ports.Count == 0) throw new System.ArgumentException("Component does not have any ports");
        }
    }
}
