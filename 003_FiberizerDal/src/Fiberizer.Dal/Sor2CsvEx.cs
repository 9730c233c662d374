/*
 * Turns a SOR trace file's bytes into a UTF-8 CSV report: a header block of measurement settings
 * and summary losses, then one row per key event. The extension method loads the trace with
 * SorPersist, writes the settings, and for each event calls static helpers that each format one
 * column. Those helpers share the rule that the first event and any event that IsMerged ties to
 * its predecessor get empty loss and attenuation cells. Both loss columns rerun
 * CumulativeLossCalculator over the events up to the current one.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

using Brasazo.SorExaminer;
using Brasazo.SorExaminer.DomainModel.Sor;

namespace Fiberizer.Dal
{
    public static class Sor2CsvEx
    {
        public static byte[] GetSorEventsAndConvertToCsvBytes(this byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                var sorData = SorPersist.Load(stream, false);

                var sb = new StringBuilder();

                sb.AppendLine("Measurement date and time," + sorData.TimeStampUtc.ToString("ddd MMM d yyyy HH:mm:ss"));
                sb.AppendLine();
                // Only the first two characters of the optical module id are kept, or fewer if it
                // is shorter.
                sb.AppendLine(string.Format("Laser,{0} {1}", sorData.OpticalModuleId.Substring(0, Math.Min(2, sorData.OpticalModuleId.Length)), sorData.NominalWavelength));
                // Adding 0.5 before formatting with no decimals makes, for example, 12.3 km print
                // as 13.
                sb.AppendLine("Distance range (km)," + (sorData.AcquisitionRangeDistance.Value + 0.5).ToString("F0"));
                sb.AppendLine(string.Format("Pulse width (ns),{0}", sorData.FixedParametersPulseWidth));
                sb.AppendLine(string.Format("Averaging time (s),{0}", sorData.AveragingTime));
                sb.AppendLine("Refractive index," + sorData.RefractionIndex.ToString("F5"));
                // Counts only data points at or beyond the negated acquisition offset.
                sb.AppendLine(string.Format("Points count,{0}", sorData.DataPoints.Count(p => p.X >= -sorData.AcquisitionOffset)));
                // The spacing of the first data-spacing entry is converted to a length with the
                // refractive index, then multiplied by 1000 so that it prints in metres.
                sb.AppendLine(
                    "Distance resolution (m)," +
                    (sorData.DataPoints.DataSpacing[Owt.Value1].DataSpacing.ToLen(sorData.RefractionIndex) * 1000)
                        .Value.ToString("F1"));

                sb.AppendLine().AppendLine();
                sb.AppendLine("Backscatter coefficient (dB)," + sorData.BackscatterCoefficient.Value.ToString("F3"));

                sb.AppendLine();
                sb.AppendLine("Optical return loss (dB)," + sorData.OpticalReturnLoss.Value.ToString("F3"));
                sb.AppendLine("End-to-end loss (dB)," + sorData.EndToEndLoss.Value.ToString("F3"));

                sb.AppendLine().AppendLine();
                sb.AppendLine("Event no.,Distance (km),Insertion loss (dB),Reflectance (dB),Cumulative loss (dB),Attenuation coefficient (dB/km),Event type,Refractive index");

                var eventsArray = sorData.KeyEvents;

                for (var eventIndex = 0; eventIndex < eventsArray.Count; eventIndex++)
                {
                    var me = eventsArray[eventIndex];

                    var eventTypeString = GetEventTypeString(eventIndex, me, eventsArray);

                    sb.Append(string.Format("{0},", me.Index));
                    sb.Append(GetEventDistanceString(me, sorData) + ",");
                    sb.Append(GetEventInsertionLossString(eventIndex, me, eventsArray, sorData) + ",");
                    sb.Append(GetEventReflectanceString(me) + ",");
                    sb.Append(GetEventCumulativeLossString(eventIndex, me, eventsArray, sorData) + ",");
                    sb.Append(GetEventAttenuationCoefficientString(eventIndex, me, eventsArray, sorData.RefractionIndex) + ",");
                    sb.Append(eventTypeString + ",");
                    // Every row repeats the refractive index of the whole file.
                    sb.Append(sorData.RefractionIndex.ToString("F5") ?? "");
                    sb.AppendLine();
                }

                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }

        static string GetEventInsertionLossString(int eventIndex, MyEvent @event, EventsCollection events, SorData sorData)
        {
            if (eventIndex == 0)
            {
                return string.Empty;
            }

            var previousEvent = events[eventIndex - 1];

            if (IsMerged(@event, previousEvent))
            {
                return string.Empty;
            }

            var isLast = events.Count == eventIndex + 1;

            if (isLast)
            {
                return string.Empty;
            }

            // A fresh calculator runs over the events up to and including this one, so each row
            // repeats the work for the whole prefix.
            var calc = new CumulativeLossCalculator();

            calc.Calc(events.Take(eventIndex + 1).ToList(), null, false);

            return calc.PrevReminder.Value.ToString("F3"); // dB
        }

        static string GetEventCumulativeLossString(int eventIndex, MyEvent @event, EventsCollection events, SorData sorData)
        {
            if (eventIndex == 0)
            {
                return string.Empty;
            }

            var previousEvent = events[eventIndex - 1];

            if (IsMerged(@event, previousEvent))
            {
                return string.Empty;
            }

            var isLast = events.Count == eventIndex + 1;

            var calc = new CumulativeLossCalculator();

            // The last event is flagged to the calculator here, while the insertion-loss column
            // leaves that event's cell empty.
            calc.Calc(events.Take(eventIndex + 1).ToList(), null, isLast);

            return calc.FullLoss.Value.ToString("F3"); // dB
        }

        static string GetEventReflectanceString(MyEvent @event)
        {
            // A first event-code character of '0' leaves the cell empty, and '2' prefixes the
            // value with >.
            if (@event.EventCode[0] == '0')
            {
                return string.Empty;
            }

            var gt = (@event.EventCode[0] == '2') ? ">" : string.Empty;

            return gt + @event.EventReflectance.Value.ToString("F3"); // dB
        }

        static string GetEventDistanceString(MyEvent @event, SorData sorData)
        {
            // The user offset is subtracted from the propagation time before it is converted to
            // distance with the refractive index.
            var dx = (@event.EventPropagationTime - sorData.UserOffset)
                .ToLen(sorData.RefractionIndex)
                .Value
                .ToString("F5"); // km

            return dx;
        }

        static string GetEventAttenuationCoefficientString(int eventIndex, MyEvent @event, EventsCollection events, double refractionIndex)
        {
            if (eventIndex == 0)
            {
                return string.Empty;
            }

            var previousEvent = events[eventIndex - 1];

            if (IsMerged(@event, previousEvent))
            {
                return string.Empty;
            }

            // The lead-in fiber coefficient is converted to dB/km using the file's refractive
            // index.
            var dbByKm = @event.LeadInFiberAttenuationCoefficient
                .ToDbByKm(refractionIndex)
                .Value
                .ToString("F3"); // dB/km

            return dbByKm;
        }

        static string GetEventTypeString(int eventIndex, MyEvent @event, EventsCollection events)
        {
            if (eventIndex == 0)
            {
                // The first event is typed B, with no further letters.
                return "B";
            }
            
            var previousEvent = events[eventIndex - 1];

            var isMerged = IsMerged(@event, previousEvent);

            var sorEventType = isMerged ? "*" : string.Empty;

            // For example, a non-merged, reflective end-of-fiber event whose second code character
            // is O gives OR, and a merged non-reflective event with positive loss gives *S+.
            if (@event.IsEndOfFiber)
            {
                sorEventType += (@event.EventCode[1] == 'O') ? 'O' : 'E';
            }


            if (@event.IsReflective)
            {
                sorEventType += 'R';
            }
            else
            {
                sorEventType += "S" + (@event.EventLoss > 0 ? '+' : '-');
            }

            return sorEventType;
        }

        static bool IsMerged(MyEvent curr, MyEvent prev)
        {
            // An event counts as merged when its propagation time lies from the previous event's
            // propagation time up to, but not including, that event's M2 value.
            var isMerged = curr.EventPropagationTime >= prev.EventPropagationTime && curr.EventPropagationTime < prev.M2;

            return isMerged;
        }
    }
}
