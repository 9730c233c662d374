/*
 * Combines one event quantity across several traces. EventCalculationMode pairs a name string id
 * with a combining function, and EventMap applies such a function to the loss, attenuation or
 * reflectance stored for each trace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brasazo.SorExaminer;
using Brasazo.SorExaminer.DomainModel.Sor;

namespace FiberizerWeb.InputModes
{
    public class EventCalculationMode
    {
        private readonly string _nameStringId;
        /// <summary>
        /// Takes all per-trace values of one quantity plus the current value and returns the value
        /// to use.
        /// </summary>
        private readonly Func<IEnumerable<double>, double, double> _getValueFunc;

        public EventCalculationMode(string nameStringId, Func<IEnumerable<double>, double, double> getValueFunc)
        {
            this._nameStringId = nameStringId;
            this._getValueFunc = getValueFunc;
        }

        public Func<IEnumerable<double>, double, double> GetValueFunc
        {
            get { return _getValueFunc; }
        }

        public string NameStringId
        {
            get { return _nameStringId; }
        }
    }

    /// <summary>
    /// Keyed by trace, so each trace contributes at most one Data entry. All three getters share
    /// the function set at construction.
    /// </summary>
    public class EventMap : Dictionary<TraceViewModel, EventMap.Data>
    {
        private readonly Func<IEnumerable<double>, double, double> _getValue;

        public class Data
        {
            public DbByKm Attenuation { get; set; }
            public Db Loss { get; set; }
            public Db Reflectance { get; set; }
        }

        public EventMap(Func<IEnumerable<double>, double, double> getValue)
        {
            _getValue = getValue;
        }

        public Db GetLoss(Db currentLoss)
        {
            // Converts each entry's Loss to double and passes the sequence with the current loss.
            // For example, a function that averages its sequence turns losses 0.2 and 0.4 into
            // 0.3. An empty map still calls the function, with an empty sequence.
            return (Db)_getValue(Values.Select(x => (double)x.Loss), (double)currentLoss);
        }

        public DbByKm GetAttenuation(DbByKm currentAttenuation)
        {
            // Follows the same path as GetLoss, over the Attenuation values.
            return (DbByKm)_getValue(Values.Select(x => (double)x.Attenuation), (double)currentAttenuation);
        }

        public Db GetReflectance(Db currentReflectance)
        {
            return (Db)_getValue(Values.Select(x => (double)x.Reflectance), (double)currentReflectance);
        }
    }
}
