/*
 * Reads OTDR parameters through a SignalR hub and shows progress as a message log with an
 * elapsed-time clock. StartAsync connects the hub, subscribes to "received" and "exception"
 * events, then polls GetOtdrParameters; hub messages are added to Messages on the UI dispatcher.
 * Whatever the outcome, StartAsync ends by dropping the subscriptions, stopping the clock and
 * enabling OK, after which Result holds the outcome.
 */
using Caliburn.Micro;
using FiberizerWeb.Infrastructure;
using Microsoft.AspNet.SignalR.Client;
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace FiberizerWeb.ViewModels.Dialogs
{
  public class ReadOtdrParametersDialogViewModel : Fiberizer.Common.ScreenDialogViewModel
  {
    private readonly IDisposable _timer;
    private readonly Tl1ServiceHubWrapper _tl1ServiceHub = IoC.Get<Tl1ServiceHubWrapper>();
    private IDisposable _onReceived;
    private IDisposable _onException;
    private string _elapsedTime;

    public Guid ProjectId { get; set; }
    public Guid OtdrId { get; set; }

    public ReadOtdrParametersResult Result { get; private set; }
    public ObservableCollection<SignalrMessage> Messages { get; private set; }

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

    public string OtdrName { get; set; }

    public ReadOtdrParametersDialogViewModel()
    {
      // The clock starts at construction, not in StartAsync; tick x = 75 shows "01:15".
      _timer = Observable
        .Interval(TimeSpan.FromSeconds(1))
        .Subscribe(x => { ElapsedTime = TimeSpan.FromSeconds(x).ToString(@"mm\:ss"); });

      Messages = new ObservableCollection<SignalrMessage>();
    }

    public async Task StartAsync()
    {
      try
      {
        AddMessageOnUi(SignalrMessage.OkMessage("starting..."));

        _tl1ServiceHub.ProjectId = ProjectId;
        _tl1ServiceHub.OtdrId = OtdrId;
        await _tl1ServiceHub.InitializeAsync();

        // Handlers are attached after InitializeAsync and before the first request, so hub
        // messages sent during polling reach the log.
        InitSignalRSubscriptions();

        // Up to 10 attempts about one second apart, where a null reply counts as busy. If all of
        // them fail, Result stays null unless the exception event set it.
        for (var i = 0; i < 10; i++)
        {
          var otdrParameters =
            await _tl1ServiceHub.HubProxy.Invoke<Fiberizer.Common.OtdrParameters>("GetOtdrParameters");
          if (otdrParameters == null)
          {
            AddMessageOnUi(SignalrMessage.OkMessage("connection or device is busy"));
            await Task.Delay(TimeSpan.FromSeconds(1));

            continue;
          }

          Result = new ReadOtdrParametersResult {IsOk = true, OtdrParameters = otdrParameters};
          AddMessageOnUi(SignalrMessage.OkMessage("OK"));

          return;
        }
      }
      catch (Exception)
      {
        //ignore
      }
      finally
      {
        // Runs after success, exhausted attempts or a caught exception alike.
        DisposeOfSignalRSubscriptions();
        CanOk = true;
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
      _onReceived = _tl1ServiceHub.HubProxy.On<string>("received", message =>
      {
        AddMessageOnUi(SignalrMessage.OkMessage(message));
      });

      _onException = _tl1ServiceHub.HubProxy.On<string>("exception", ex =>
      {
        AddMessageOnUi(SignalrMessage.ErrorMessage(ex));

        // A later successful attempt overwrites this with an OK result.
        Result = new ReadOtdrParametersResult {WasException = true, ExceptionMessage = ex};
      });
    }

    private void AddMessageOnUi(SignalrMessage signalrMessage)
    {
      // Hub callbacks may run off the UI thread, so the ObservableCollection is changed only on
      // the dispatcher.
      App.Current.DispatcherBeginInvoke(() =>
      {
        signalrMessage.MakeSureTimeIsInUserLocale();
        Messages.Add(signalrMessage);
      });
    }

    public class ReadOtdrParametersResult
    {
      public bool IsOk { get; set; }
      public bool WasCancelled { get; set; }
      public bool WasException { get; set; }
      public string ExceptionMessage { get; set; }
      public Fiberizer.Common.OtdrParameters OtdrParameters { get; set; }
    }
  }
}
