/*
 * Test helper that counts PropertyChanged notifications per property name. Verify checks the exact
 * count for one name and resets it to zero, AndNothingMore fails if any counter is nonzero, and
 * Dispose runs that check before unsubscribing. DebuggerStepThrough makes the debugger step over
 * its methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

namespace Brasazo.SharedCommons.UnitTest
{
    [DebuggerStepThrough]
    public class NpcChecker : IDisposable
    {
        private INotifyPropertyChanged _component;
        private readonly Dictionary<string, int> _counters = new Dictionary<string, int>();
        private readonly string _name;

        public NpcChecker(INotifyPropertyChanged component)
        {
            _component = component;
            _component.PropertyChanged += On;
            _name = _component.ToString();
        }

        private void On(object sender, PropertyChangedEventArgs e)
        {
            // A null PropertyName makes the dictionary throw ArgumentNullException.
            if (!_counters.ContainsKey(e.PropertyName))
                _counters[e.PropertyName] = 1;
            else
                _counters[e.PropertyName] += 1;
        }

        public void Verify(string propertyName, int expectedCount)
        {
            if (_component == null)
            {
                throw new ObjectDisposedException(_name);
            }

            int actualCount;
            // An unseen name leaves actualCount at 0, so expecting 0 passes for a property that
            // never fired.
            _counters.TryGetValue(propertyName, out actualCount);
            if (expectedCount != actualCount)
                throw new Exception($"How many times INotifyPropertyChanged.PropertyChanged event was called on object {_name}");

            // Resetting to zero instead of removing the entry is enough, since AndNothingMore only
            // fails on nonzero counts.
            _counters[propertyName] = 0;
        }

        public void AndNothingMore()
        {
            if (_component == null)
            {
                throw new ObjectDisposedException(_name);
            }

            foreach (var counter in _counters)
            {
                if (counter.Value != 0)
                    throw new Exception($"{_name + "." + counter.Key}");
            }
        }

        public static void AndNothingMore(params NpcChecker[] list)
        {
            foreach (var test in list)
            {
                test.AndNothingMore();
            }
        }

        public void Dispose()
        {
            // If unverified notifications remain, this throws and the handler stays subscribed.
            AndNothingMore();
            _component.PropertyChanged -= On;
            _component = null;
        }
    }
}
