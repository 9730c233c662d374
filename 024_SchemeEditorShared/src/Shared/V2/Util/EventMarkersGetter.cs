using System;
using System.Collections.Generic;
using System.Linq;
namespace SchemeEditorShared.V2.Util
{
    /// <summary>
    /// Computes m2/m3/m4 marker positions for the events of a trace.
    /// </summary>
    public class EventMarkersGetter
    {
        private readonly List<double> _eventsLocations;
        ///<summary>
        ///Marker locations.
        /// </summary>
        /// <returns>
        /// List of marker positions.
        /// [i][0] is the previous M3 marker position of event i,
        /// [i][1] is M2 marker position of event i,
        /// [i][2] is an event location of event i,
        /// [i][3] is M3 marker position of event i,
        /// [i][4] is M4 marker position of event i.
        /// </returns>
        public List<double[]> MarkersLocations { get; private set; }
        public double M3Delta { get; }
        public double M2M4Delta { get; }

        public double FrontPanelOffset { get; }

        public EventMarkersGetter(List<double> eventsLocation, double m2m4Delta = 0, double m3Delta = 0, double frontPanelOffset = 0)
        {
            if (m2m4Delta < 0)
            {
                throw new ArgumentException("m2m4Delta");
            }
            if (m3Delta < 0)
            {
                throw new ArgumentException("m3Delta");
            }
            _eventsLocations = eventsLocation;
            M3Delta = m3Delta;
            M2M4Delta = m2m4Delta;
            FrontPanelOffset = frontPanelOffset;
            RecalculateMarkersLocations();
        }

        private void RecalculateMarkersLocations()
        {
            MarkersLocations = GetMarkerslocations();
        }

        private List<double[]> GetMarkerslocations()
        {
            if (_eventsLocations.Count < 2)
            {
                throw new InvalidOperationException("A trace has less than 2 events.");
            }
            var markerLocations = new List<double[]>
            {
                GetFirstEventMarkers(_eventsLocations[0], _eventsLocations[1])
            };
            for (var i = 1; i < _eventsLocations.Count - 1; i++)
            {
                markerLocations.Add(GetEventMarkers(_eventsLocations[i], markerLocations.Last()[3], _eventsLocations[i + 1]));
            }
            markerLocations.Add(GetLastEventMarkers(_eventsLocations.Last(), markerLocations.Last()[3]));
            return markerLocations;
        }

        /// <summary>
        /// Gets event markers' position
        /// </summary>
        /// <param name="location">event location</param>
        /// <param name="previousM3Location">previous marker location</param>
        /// <param name="nextLocation">next event location</param>
        /// <returns>
        /// [0] is the previous M3 marker position of event i,
        /// [1] is M2 marker position of event i,
        /// [2] is an event location of event i,
        /// [3] is M3 marker position of event i,
        /// [4] is M4 marker position of event i.
        /// </returns>
        private double[] GetEventMarkers(double location, double previousM3Location, double nextLocation)
        {
            var m2Pos = Math.Max(location - M2M4Delta, previousM3Location);
            var m3Pos = Math.Min(location + M3Delta, nextLocation);
            var m4Pos = Math.Max(nextLocation - M2M4Delta, m3Pos);
            return new[] { previousM3Location, m2Pos, location, m3Pos, m4Pos };
        }
        /// <summary>
        /// Gets first event markers' position
        /// 
        /// When the front panel offset is larger than the sum of the M2/M4 and M3 deltas,
        /// the markers preceding the first event are placed before the start of the trace.
        /// </summary>
        /// <param name="location">event location</param>
        /// <param name="nextLocation">next event location</param>
        /// <returns>
        /// [0] is the previous M3 marker position of event i,
        /// [1] is M2 marker position of event i,
        /// [2] is an event location of event i,
        /// [3] is M3 marker position of event i,
        /// [4] is M4 marker position of event i.
        /// </returns>
        private double[] GetFirstEventMarkers(double location, double nextLocation)
        {
            var m3Posfirst = location;
            var m2Pos = location;
            if (FrontPanelOffset > M2M4Delta + M3Delta)
            {
                m3Posfirst = M3Delta - FrontPanelOffset;
                m2Pos = -M2M4Delta;
            }
            var m3Pos = Math.Min(location + M3Delta, nextLocation);
            var m4Pos = Math.Max(nextLocation - M2M4Delta, m3Pos);
            return new[] { m3Posfirst, m2Pos, location, m3Pos, m4Pos };
        }

        /// <summary>
        /// Gets last event markers' position
        /// </summary>
        /// <param name="location">event location</param>
        /// <param name="previousM3Location">previous marker location</param>
        /// <returns>
        /// [0] is the previous M3 marker position of event i,
        /// [1] is M2 marker position of event i,
        /// [2] is an event location of event i,
        /// [3] is M3 marker position of event i,
        /// [4] is M4 marker position of event i.
        /// </returns>
        private double[] GetLastEventMarkers(double location, double previousM3Location)
        {
            var m2Pos = Math.Max(location - M2M4Delta, previousM3Location);
            return new[] { previousM3Location, m2Pos, location, location, location };
        }
    }
}
