/*
 * Collects the distances, in km, at which fiber ends occur along the network beyond the first
 * coupler. The cumulative distances come from a recursive walk that adds each fiber's length and
 * fans out through couplers. After the walk, locations past MaxDistance are cut back to a single
 * point at MaxDistance. A lone start point gets a companion M3Delta away, and the list is sorted
 * and made distinct. Otdr must be set before Run, and Run returns this so calls can be chained.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TraceGen
{
    public class EptGetter
    {
        public const double BeginOfFiberDistance = 0;

        public double MaxDistance { get; set; }
        public double M3Delta { get; set; }
        public Otdr Otdr { get; set; }

        public List<double> EventLocations { get; private set; }

        public EptGetter Run()
        {
            // The layout must be OTDR, then a fiber, then a coupler on that fiber's End1, then a
            // fiber on coupler port 1. Any other arrangement fails the casts, and distances count
            // from the start of that last fiber.
            Fiber fiber = (Fiber)((Coupler)((Fiber)Otdr.GetConnectedComponent()).GetConnectedComponent1()).GetConnectedComponent(1);

            // Distance 0 is always seeded, so the list begins at that fiber's start.
            EventLocations = new List<double>() { BeginOfFiberDistance };
            UpdateEventLocations(fiber, BeginOfFiberDistance);

            // Any locations beyond MaxDistance are replaced by one at MaxDistance. For example,
            // [0, 5, 12] with MaxDistance 10 becomes [0, 5, 10].
            if (EventLocations.Any(el => el > MaxDistance))
            {
                EventLocations.RemoveAll(el => el > MaxDistance);
                EventLocations.Add(MaxDistance);
            }

            // A single remaining location gets a second one M3Delta further on. The two merge in
            // Distinct only when M3Delta is 0.
            if (EventLocations.Count == 1)
            {
                EventLocations.Add(BeginOfFiberDistance + M3Delta);
            }

            EventLocations = EventLocations.OrderBy(el => el).Distinct().ToList();
            if (EventLocations.Count == 0)
            {
                throw new InvalidOperationException("First event must be added");
            }

            return this;
        }

        /// <summary>
        /// A fiber adds Length/1000 and continues from its End1 neighbour. A coupler adds no
        /// distance and fans out over its ports from 1 upward, so port 0 is never followed.
        /// </summary>
        private void UpdateEventLocations(IComponent component, double distance)
        {
            switch (component)
            {
                case null:
                    return;
                case Fiber fiber:
                    double currentDistance = distance + (fiber.Length / 1000);
                    EventLocations.Add(currentDistance);
                    UpdateEventLocations(fiber.GetConnectedComponent1(), currentDistance);
                    break;
                case Coupler coupler:
                    for (int i = 1; i < coupler.Ports.Count; ++i)
                    {
                        var connectedComponent = coupler.GetConnectedComponent(i);
                        if (connectedComponent != null)
                        {
                            UpdateEventLocations(connectedComponent, distance);
                        }
                    }
                    break;
                default:
                    // Any other component type, an Otdr for example, stops the walk with an
                    // exception.
                    throw new ArgumentException(component.GetType().Name + " not supported type in events traversal");
            }
        }
    }
}
