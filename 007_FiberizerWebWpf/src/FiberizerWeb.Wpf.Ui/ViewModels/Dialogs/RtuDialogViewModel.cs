/*
 * Runs a dialog that sends a caller-supplied list of SignalR commands to one RTU in order and
 * shows its progress live. StartAsync configures the shared RtuHubWrapper from the selected
 * project and the RtuId and RtuBaseAddress properties, then subscribes to the hub's "received" and
 * "exception" events. Next it awaits each command, with a one-second pause after each. Stop raises
 * the cancellation flag that StartAsync checks between commands. Hub events and status lines go
 * into Messages through the dispatcher. Once the loop ends or throws, the subscriptions and timer
 * are torn down, Stop is disabled and Ok is enabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fiberizer.Common;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.Utils;
using Languages;
using Microsoft.AspNet.SignalR.Client;

namespace FiberizerWeb.ViewModels.Dialogs
{
    public class RtuDialogViewModel : ScreenDialogViewModel
    {
        /// <summary>
        /// Cancelled only by Stop and read only between commands, so an await already in progress
        /// is not interrupted by it.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        public readonly RtuHubWrapper RtuHubWrapper = Caliburn.Micro.IoC.Get<RtuHubWrapper>();

        private string _elapsedTime;
        public string ElapsedTime
        {
            get => _elapsedTime;
            set
            {
                if (_elapsedTime == value)
                    return;
                _elapsedTime = value;
                NotifyOfPropertyChange(() => ElapsedTime);
            }
        }

        private string _headerText;
        public string HeaderText
        {
            get => _headerText;
            set
            {
                if (_headerText == value)
                    return;
                _headerText = value;
                NotifyOfPropertyChange(() => HeaderText);
            }
        }

        public ObservableCollection<SignalrMessage> Messages { get; private set; }

        public string RtuBaseAddress { get; set; }
        public Guid RtuId { get; set; }

        public bool IsAutoClose { get; set; }

        private IDisposable _onReceived;
        private IDisposable _onException;
        private readonly IDisposable _timer;
        private bool _canStop;

        public RtuDialogViewModel()
        {
            // Interval's first tick is 0 and arrives after one second, so the clock shows 00:00
            // after a second and tick 75 shows 01:15.
            _timer = Observable.Interval(TimeSpan.FromSeconds(1)).Subscribe(x => { ElapsedTime = TimeSpan.FromSeconds(x).ToString(@"mm\:ss"); });
            Messages = new ObservableCollection<SignalrMessage>();
        }


        public async Task StartAsync()
        {
            try
            {
                AddMessageOnUi(SignalrMessage.OkMessage("starting..."));
                
                // These three values must be set before InitializeAsync, and InitializeAsync must
                // finish before HubProxy is used to subscribe or invoke.
                RtuHubWrapper.ProjectId = Caliburn.Micro.IoC.Get<ProjectToolbarViewModel>().SelectedProject.Id;
                RtuHubWrapper.RtuId = RtuId;
                RtuHubWrapper.RtuBaseAddress = RtuBaseAddress;
                await RtuHubWrapper.InitializeAsync();

                InitSignalRSubscriptions();

                CanStop = true;

                var allCallsSucceeded = true;
                foreach (var signalRCommand in SignalRCommands)
                {
                    // After Stop, each remaining command is skipped, but its OnFailure still runs,
                    // so every command ends in either success or a failure callback.
                    if (_cancellationTokenSource.IsCancellationRequested)
                    {
                        signalRCommand.OnFailure?.Invoke();
                        continue;
                    }

                    try
                    {
                        await signalRCommand.AsyncMethod(RtuHubWrapper.HubProxy);
                    }
                    catch (Exception)
                    {
                        // A failed command does not end the loop; later commands still run, and
                        // the flag only blocks auto-close.
                        allCallsSucceeded = false;
                        signalRCommand.OnFailure?.Invoke();
                    }

                    // The pause also follows the last command, so the dialog always stays open at
                    // least one second per command.
                    await Task.Delay(TimeSpan.FromSeconds(1));
                }

                // Auto-close needs all three conditions: a cancelled run or any failed call leaves
                // the dialog open for the user to read the messages.
                if (IsAutoClose && allCallsSucceeded && !_cancellationTokenSource.IsCancellationRequested)
                {
                    AddMessageOnUi(SignalrMessage.OkMessage("OK"));
                    CloseDialog();
                }
            }
            finally
            {
                // Runs even if InitializeAsync throws, so Ok is always enabled again and the timer
                // stops; the exception still reaches the caller.
                DisposeOfSignalRSubscriptions();
                CanStop = false;
                CanOk = true;
                _timer.Dispose();
            }
        }


        private void InitSignalRSubscriptions()
        {
            // Each On registration returns a handle, kept so the finally block can remove the
            // handler.
            _onReceived = RtuHubWrapper.HubProxy.On<string>("received", message => { AddMessageOnUi(SignalrMessage.OkMessage(message)); });

            _onException = RtuHubWrapper.HubProxy.On<string>("exception", ex => { AddMessageOnUi(SignalrMessage.ErrorMessage(ex)); });
        }
        private void DisposeOfSignalRSubscriptions()
        {
            _onReceived?.Dispose();
            _onException?.Dispose();
        }

        public void AddMessageOnUi(SignalrMessage signalrMessage)
        {
            // Hub callbacks and the StartAsync loop call this, and the message is localised and
            // added inside the dispatcher callback rather than on the caller's thread.
            App.Current.DispatcherBeginInvoke(() =>
            {
                signalrMessage.MakeSureTimeIsInUserLocale();
                Messages.Add(signalrMessage);
            });
        }


        public void CloseDialog()
        {
            App.Current.DispatcherBeginInvoke(() =>
            {
                // CanOk is set to true inside the dispatcher callback, just before Ok runs.
                CanOk = true;
                Ok();
            });
        }

        public void Stop()
        {
            CanStop = false;
            _cancellationTokenSource.Cancel();
            // The hub call is not awaited, so Stop returns at once and any failure of that call is
            // not observed here.
            RtuHubWrapper.HubProxy.Invoke("Stop");
            AddMessageOnUi(SignalrMessage.BreakMessage("Stopping..."));
        }
        public bool CanStop
        {
            get => _canStop;
            set
            {
                if (_canStop == value)
                    return;
                _canStop = value;
                NotifyOfPropertyChange(() => CanStop);
            }
        }


        /// <summary>
        /// Must be set before StartAsync, which enumerates it directly.
        /// </summary>
        public List<SignalRCommand> SignalRCommands { get; set; }

        /// <summary>
        /// AsyncMethod gets the initialised hub proxy; OnFailure runs when AsyncMethod throws or
        /// when the command is skipped after Stop.
        /// </summary>
        public class SignalRCommand
        {
            public Func<IHubProxy, Task> AsyncMethod { get; set; }
            public Action OnFailure { get; set; }
        }
    }
}
