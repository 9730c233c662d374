/*
 * Runs a full trace measurement on an OTDR through a SignalR hub and shows progress messages in a
 * dialog. StartAsync sets the project and OTDR ids on the shared hub wrapper, initializes it and
 * subscribes to the hub's "received" and "exception" events. It then invokes "GenerateTraceFull"
 * up to ten times, pausing one second after each null reply. Result is shared by StartAsync, Stop
 * and the "exception" handler: Stop marks it cancelled, which ends the loop, and a successful call
 * fills it and closes the dialog. Whatever the outcome, the finally block removes the
 * subscriptions, enables OK, disables Stop and stops the timer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Microsoft.AspNet.SignalR.Client;

using Fiberizer.Common;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.LorvarelService;

namespace FiberizerWeb.ViewModels.Dialogs
{
    public class GenerateTraceFullDialogViewModel : ScreenDialogViewModel
    {
        public string ResultingSorName { get; set; }
        public MeasurementParameters[] MeasurementParametersCollection { get; set; }
        public Guid OtdrId { get; set; }
        public Guid ProjectId { get; set; }
        public Guid CableInstanceFileId { get; set; }
        public string FiberKey { get; set; }
        public Tl1ServiceResult Result { get; set; }
        public ObservableCollection<SignalrMessage> Messages { get; private set; }

        public GenerateTraceFullDialogViewModel()
        {
            // Interval emits 0, 1, 2… one second apart, so x counts whole seconds; for example, x
            // = 75 is shown as "01:15".
            _timer = Observable.Interval(TimeSpan.FromSeconds(1))
                               .Subscribe(x => ElapsedTime = TimeSpan.FromSeconds(x).ToString("mm\\:ss"));
            Messages = new ObservableCollection<SignalrMessage>();
        }

        private readonly Tl1ServiceHubWrapper _tl1ServiceHub = IoC.Get<Tl1ServiceHubWrapper>();
        private readonly IDisposable _timer;
        private IDisposable _onReceived;
        private IDisposable _onException;

        public async Task StartAsync()
        {
            try
            {
                AddMessageOnUi(SignalrMessage.OkMessage("starting..."));
                _tl1ServiceHub.ProjectId = ProjectId;
                _tl1ServiceHub.OtdrId = OtdrId;
                await _tl1ServiceHub.InitializeAsync();
                // Stop is enabled only after InitializeAsync, so Stop can reach HubProxy.
                CanStop = true;
                InitSignalRSubscriptions();

                // The loop ends after ten attempts or once Result is marked cancelled. If every
                // attempt returns null, the method falls through to finally, and Result stays
                // whatever it was before the loop.
                for (var attempts = 0; attempts < 10 && !(Result?.WasCancelled ?? false); attempts++)
                {
                    // Whole trace measurement
                    var wavelengthMeasurements =
                        await _tl1ServiceHub.HubProxy.Invoke<Dictionary<double, WavelengthMeasurement>>("GenerateTraceFull",
                                                                                         MeasurementParametersCollection,
                                                                                         ResultingSorName, CableInstanceFileId,
                                                                                         FiberKey);

                    // Stop may run while the invoke is awaited. Returning here keeps the cancelled
                    // Result, and finally still runs.
                    if (Result?.WasCancelled ?? false)
                        return;
                    if (wavelengthMeasurements == null)
                    {
                        AddMessageOnUi(SignalrMessage.OkMessage("connection or device is busy"));
                        await Task.Delay(TimeSpan.FromSeconds(1));
                        continue;
                    }

                    // Joins the SorFileId of each returned measurement into one comma-separated
                    // message.
                    var measuredWavelengths =
                        string.Join(", ", wavelengthMeasurements.Select(x => x.Value.SorFileId));

                    Result = new Tl1ServiceResult
                    {
                        IsOk = true,
                        WavelengthMeasurements = wavelengthMeasurements,
                    };

                    AddMessageOnUi(SignalrMessage.OkMessage(measuredWavelengths));
                    // The close is queued on the dispatcher, so the finally block below runs
                    // before the dialog actually closes.
                    CloseDialog();
                    return;
                }
            }
            catch (Exception e)
            {
                // This replaces any earlier Result, including a cancelled one.
                AddMessageOnUi(SignalrMessage.ErrorMessage(e.Message));
                Result = new Tl1ServiceResult
                {
                    WasException = true,
                    ExceptionMessage = e.Message,
                };
            }
            finally
            {
                DisposeOfSignalRSubscriptions();
                CanOk = true;
                CanStop = false;
                _timer.Dispose();
            }
        }

        private void DisposeOfSignalRSubscriptions()
        {
            _onReceived?.Dispose();
            _onException?.Dispose();
        }

        private void InitSignalRSubscriptions()
        {
            // Each On call returns a subscription whose disposal removes the handler. Handlers may
            // run off the UI thread, so messages go through AddMessageOnUi.
            _onReceived =
                _tl1ServiceHub.HubProxy.On<string>("received", x => AddMessageOnUi(SignalrMessage.OkMessage(x)));

            // An "exception" event sets Result but does not stop the loop, so a later successful
            // reply overwrites it.
            _onException = _tl1ServiceHub.HubProxy.On<string>("exception", ex =>
            {
                AddMessageOnUi(SignalrMessage.ErrorMessage(ex));
                Result = new Tl1ServiceResult
                {
                    WasException = true,
                    ExceptionMessage = ex,
                };
            });
        }

        private void CloseDialog()
        {
            // OK is enabled and Ok is called in the same dispatcher call, so the dialog closes
            // through the normal OK path.
            App.Current.DispatcherBeginInvoke(() =>
            {
                CanOk = true;

                Ok();
            });
        }

        /// <summary>
        /// Queues the addition on the dispatcher, because the bound collection is changed from hub
        /// callbacks and after awaits.
        /// </summary>
        private void AddMessageOnUi(SignalrMessage signalrMessage) =>
            App.Current.DispatcherBeginInvoke(() =>
            {
                // The message time is converted to the user's locale before it is added.
                signalrMessage.MakeSureTimeIsInUserLocale();
                Messages.Add(signalrMessage);
            });

        // Backing fields

        private string _elapsedTime;
        private bool _canStop;

        // Properties

        public string ElapsedTime
        {
            get { return _elapsedTime; }
            set
            {
                // A change is raised only when the value actually differs, so a repeated tick
                // value causes no notification.
                if (_elapsedTime == value)
                    return;

                _elapsedTime = value;

                NotifyOfPropertyChange(() => ElapsedTime);
            }
        }

        public bool CanStop
        {
            get { return _canStop; }
            set
            {
                if (_canStop == value)
                    return;

                _canStop = value;

                NotifyOfPropertyChange(() => CanStop);
            }
        }

        /// <summary>
        /// Asks the hub to stop without awaiting the call and marks Result cancelled, so StartAsync
        /// stops at its next check.
        /// </summary>
        public void Stop()
        {
            CanStop = false;
            _tl1ServiceHub.HubProxy.Invoke("Stop");

            Result = new Tl1ServiceResult
            {
                WasCancelled = true
            };

            AddMessageOnUi(SignalrMessage.BreakMessage("Stopping..."));
        }

        // Nested classes

        public class Tl1ServiceResult
        {
            public Dictionary<double, WavelengthMeasurement> WavelengthMeasurements { get; set; }
            public bool IsOk { get; set; }
            public bool WasCancelled { get; set; }
            public bool WasException { get; set; }
            public string ExceptionMessage { get; set; }
        }
    }
}
