using System.Collections.Generic;

namespace Brasazo.SorExaminer.DomainModel.Sor
{
    /// <summary>
    /// The losses along key events up to the last one: the fibre and the events before it (FullLoss; with its own loss too
    /// when asked) and its own loss (PrevReminder).
    /// </summary>
    public class CumulativeLossCalculator
    {
        public Db FullLoss { get; private set; }

        public Db PrevReminder { get; private set; }

        /// <param name="from">The event the losses are counted from; the first one when null.</param>
        public void Calc(IList<MyEvent> events, MyEvent from, bool includeLastEventLoss)
        {
            Db loss = 0;
            for (var i = from == null ? 1 : events.IndexOf(from) + 1; i < events.Count; i++)
            {
                var previous = events[i - 1];
                loss += (previous.IsLossCalculable ? previous.EventLoss : 0)
                    + events[i].LeadInFiberAttenuationCoefficient * (events[i].EventPropagationTime - previous.EventPropagationTime);
            }
            var last = events[events.Count - 1];
            PrevReminder = last.IsLossCalculable ? last.EventLoss : 0;
            FullLoss = includeLastEventLoss ? loss + PrevReminder : loss;
        }
    }
}
