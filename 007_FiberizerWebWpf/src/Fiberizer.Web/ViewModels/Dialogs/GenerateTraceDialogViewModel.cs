/*
 * Runs a trace measurement on a remote OTDR through a SignalR hub and reports progress in a
 * dialog. StartAsync points the hub at the project and OTDR and sends the measurement parameters.
 * It then asks for a full measurement up to ten times, retrying after a second each time the hub
 * answers with an empty id. The attempts end on a real id, a cancel from Stop, or an exception,
 * and Result records the outcome. Hub messages are appended to Messages on the UI thread, and a
 * timer updates the elapsed time once a second until StartAsync finishes.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Fiberizer.Common;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.LorvarelService;
using Microsoft.AspNet.SignalR.Client;

namespace FiberizerWeb.ViewModels.Dialogs
{
    public class GenerateTraceDialogViewModel : ScreenDialogViewModel
    {
        public String ResultingSorName { get; set; }
        public MeasurementParameters MeasurementParameters { get; set; }
        public Guid OtdrId { get; set; }
        public Guid ProjectId { get; set; }
        public GenerationResult Result { get; private set; }
        public ObservableCollection<SignalrMessage> Messages { get; private set; }

        /// <summary>
        /// Resolved from the container when the view model is constructed.
        /// </summary>
        private readonly Tl1ServiceHubWrapper _tl1ServiceHub = IoC.Get<Tl1ServiceHubWrapper>();

        public GenerateTraceDialogViewModel()
        {
            // Interval's first value, 0, arrives after one second, so the display runs a second
            // behind: at five seconds it shows "00:04". mm shows only the minutes part, so 61
            // minutes shows "01:00".
            _timer = Observable.Interval(TimeSpan.FromSeconds(1))
                .Subscribe(x => ElapsedTime = TimeSpan.FromSeconds(x).ToString("mm\\:ss"));
            Messages = new ObservableCollection<SignalrMessage>();
        }

        public async Task StartAsync()
        {
            try
            {
                AddMessageOnUi(SignalrMessage.OkMessage("starting..."));

                _tl1ServiceHub.ProjectId = ProjectId;
                _tl1ServiceHub.OtdrId = OtdrId;

                // HubProxy is used only after this completes, and Stop is enabled only after that.
                await _tl1ServiceHub.InitializeAsync();

                CanStop = true;

                // Handlers are attached before the measurement call so messages sent during it
                // reach the list.
                InitSignalRSubscriptions();

                await _tl1ServiceHub.HubProxy.Invoke("SetOtdrParameters", MeasurementParameters);

                // Runs at most ten attempts and stops early once Stop has marked Result as
                // cancelled. If all ten return an empty id, the loop ends without setting a
                // success result and the dialog stays open with OK enabled.
                for (int i = 0; i < 10 && !(Result?.WasCancelled ?? false); i++)
                {
                    var resultSorId = await _tl1ServiceHub.HubProxy.Invoke<Guid>("RunAndGetFullMeasurement", ResultingSorName);

                    // Stop can run while the call is awaited, so the flag is checked again before
                    // the returned id is used.
                    if (Result?.WasCancelled ?? false)
                        return;

                    if (resultSorId == Guid.Empty)
                    {
                        AddMessageOnUi(SignalrMessage.OkMessage("connection or device is busy"));
                        await Task.Delay(TimeSpan.FromSeconds(1));
                    }
                    else
                    {
                        Result = new GenerationResult { IsOk = true, SorFileId = resultSorId };
                        AddMessageOnUi(SignalrMessage.OkMessage("OK"));
                        // Closing is queued on the dispatcher; the return below still runs the
                        // finally block first.
                        CloseDialog();

                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while connecting or invoking ends here and replaces Result with the
                // exception message.
                AddMessageOnUi(SignalrMessage.ErrorMessage(ex.Message));
                Result = new GenerationResult { WasException = true, ExceptionMessage = ex.Message };
            }
            finally
            {
                // Runs for every outcome: it detaches the hub handlers, enables OK, disables Stop
                // and stops the timer, which freezes the elapsed time.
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
            _onReceived = _tl1ServiceHub.HubProxy.On<String>("received", x =>
                AddMessageOnUi(SignalrMessage.OkMessage(x)));

            // The loop checks only WasCancelled, so an exception event records its message but
            // does not end the attempts by itself.
            _onException = _tl1ServiceHub.HubProxy.On<String>("exception", ex =>
            {
                AddMessageOnUi(SignalrMessage.ErrorMessage(ex));
                Result = new GenerationResult { WasException = true, ExceptionMessage = ex };
            });
        }

        private void CloseDialog()
        {
            // CanOk is set inside the same queued action, just before Ok is called.
            App.Current.DispatcherBeginInvoke(() =>
            {
                CanOk = true;
                Ok();
            });
        }

        private void AddMessageOnUi(SignalrMessage signalrMessage)
        {
            App.Current.DispatcherBeginInvoke(() =>
            {
                signalrMessage.MakeSureTimeIsInUserLocale();
                Messages.Add(signalrMessage);
            });
        }

        string _elapsedTime;

        public string ElapsedTime
        {
            get { return _elapsedTime; }
            set
            {
                if (_elapsedTime == value) return;
                _elapsedTime = value;
                NotifyOfPropertyChange(() => ElapsedTime);
            }
        }

        private bool _canStop;
        public bool CanStop
        {
            get { return _canStop; }
            set
            {
                if (_canStop == value) return;
                _canStop = value;
                NotifyOfPropertyChange(() => CanStop);
            }
        }

        /// <summary>
        /// The hub call is not awaited. The cancelled Result is what makes StartAsync's loop stop
        /// at its next check.
        /// </summary>
        public void Stop()
        {
            CanStop = false;

            _tl1ServiceHub.HubProxy.Invoke("Stop");

            Result = new GenerationResult { WasCancelled = true };
            AddMessageOnUi(SignalrMessage.BreakMessage("Stopping..."));
        }

        readonly IDisposable _timer;
        IDisposable _onReceived;
        IDisposable _onException;

        /// <summary>
        /// Outcome of a run; SorFileId is meaningful only when IsOk is true.
        /// </summary>
        public class GenerationResult
        {
            public Guid SorFileId { get; set; }
            public Boolean IsOk { get; set; }
            public Boolean WasCancelled { get; set; }

            public Boolean WasException { get; set; }
            public String ExceptionMessage { get; set; }
        }
    }
}
