/*
 * Shared base for the optical tester documents. It holds the metadata props, the threshold checker
 * taken from the IoC container, and the document's creator. A subscription calls NotifyAll
 * whenever the OLTS thresholds are updated. Subclasses override NotifyAll to refresh their own
 * pass states.
 */
using System;
using System.Collections.Generic;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using Caliburn.Micro;
using FiberizerApi.Shared.Models.OpticalTester;
using FiberizerWeb.AbstractUi.Document;
using Brasazo.SorExaminer.EventsTable;

// ReSharper disable once CheckNamespace
namespace FiberizerWeb.DocumentManagement.Documents
{
    public abstract class OpticalTesterViewModelBase : EditingViewModel
    {

        /// <summary>
        /// Taken from the Caliburn IoC container, so one must be registered before any subclass is
        /// constructed.
        /// </summary>
        protected readonly INotifyOltsThresholdChecker ThresholdChecker;
        private readonly IDisposable _subscription;
        public IHaveName Creator { get;}

        private List<IFlexProp> _props;
        public List<IFlexProp> Props
        {
            get { return _props; }
            set
            {
                if (Equals(value, _props))
                    return;
                _props = value;
                NotifyOfPropertyChange(() => Props);
            }
        }

        /// <summary>
        /// Read from the checker's settings on every access; NotifyAll raises its change so
        /// bindings pick up new settings.
        /// </summary>
        public bool EnablePassFail => ThresholdChecker.CheckerSettings.EnableOltsPassFail;


        protected OpticalTesterViewModelBase(IFileEditor fileEditor) : base(fileEditor)
        {
            Creator = fileEditor;
            ThresholdChecker = IoC.Get<INotifyOltsThresholdChecker>();

            // Keeps the registration alive; any threshold update re-runs the subclass's NotifyAll
            // override.
            _subscription = ThresholdChecker.TrackProp()
                .RegisterHandler(x => x.OltsThresholdsUpdated, x =>
                {
                    NotifyAll();
                });

        }
        public abstract ApiOpticalTester ToApiOpticalTester();
        /// <summary>
        /// Subclasses call this base first, then add their own computed properties.
        /// </summary>
        public virtual void NotifyAll()
        {
            NotifyOfPropertyChange(() => EnablePassFail);
        }
    }
}
