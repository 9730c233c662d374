/*
 * A settings page that shows the synchronization log and starts a synchronization run. The
 * constructor resolves the shared SynchronizationBus from the IoC container, subscribes to its log
 * updates, and copies the current log into Log, so the page has text before the next update.
 * Synchronize just forwards to the bus.
 */
using System;
using System.Reactive.Linq;
using Caliburn.Micro;
using FiberizerWeb.Utils;
using Languages;

namespace FiberizerWeb.Shared.ViewModels.Settings
{
    public class SynchronizeSettingsViewModel : SettingsPartViewModel
    {
        private readonly SynchronizationBus _synchronizationBus;
        private IDisposable _refreshLogSubscription;
        private string _log;

        #region public string Log

        public string Log
        {
            get { return _log; }
            set
            {
                if (value == _log) return;
                _log = value;
                NotifyOfPropertyChange(() => Log);
            }
        }

        #endregion (public string Log)

        public SynchronizeSettingsViewModel() : base(Strings.IDS_Synchronization)
        {
            _synchronizationBus = IoC.Get<SynchronizationBus>();
            // The subscription is stored in a field. Each value pushed by the bus replaces the
            // whole Log text rather than appending to it.
            _refreshLogSubscription =
                _synchronizationBus.LogUpdatedSubject.AsObservable()
                    .SubscribeOnDispatcher()
                    .Subscribe(resultingLog => Log = resultingLog);
            // Seeding happens after the subscription is made, so the page starts with the log as
            // it already stands.
            Log = _synchronizationBus.ResultingLog;
        }

        public void Synchronize()
        {
            _synchronizationBus.Synchronize();
        }
    }
}
