/*
 * Runs asynchronous UI work while showing a busy or loading indicator, and turns failures into
 * logged errors and an error message box. Both RunSafely overloads, and the Save wrappers built on
 * them, wrap the work in DoRunSafely. DoRunSafely silently drops cancellations and web errors,
 * logs everything else, and then either rethrows it or passes it to HandleError. HandleError picks
 * a localized or server-supplied message according to the exception type. The loading variant also
 * takes a cancellation token source and delay hints from the loading manager for the given state.
 */
using System;
using System.Net;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Fiberizer.Common;
using FiberizerShared;
using FiberizerWeb.Abstract;
using FiberizerWeb.AuthenticationService;
using FiberizerWeb.Shared.Infrastructure;
using FiberizerWeb.ViewModels;
using Languages;
using Caliburn.Micro;

namespace FiberizerWeb.Infrastructure
{
    public class ExceptionHandler : IExceptionHandler
    {
        private readonly IBusyIndicator _busyIndicator;
        private readonly IMessageBoxService _messageBoxService;
        private readonly LoadingManager _loadingManager;
        private readonly IApplicationLogger _applicationLogger;

        public ExceptionHandler(IBusyIndicator busyIndicator, IMessageBoxService messageBoxService,
            LoadingManager loadingManager,
            IApplicationLogger applicationLogger)
        {
            _busyIndicator = busyIndicator;
            _messageBoxService = messageBoxService;
            _loadingManager = loadingManager;
            _applicationLogger = applicationLogger;
        }

        /// <summary>
        /// The indicator is set before the work starts and stopped in finally, so it is cleared
        /// even when an exception is rethrown.
        /// </summary>
        public async Task RunSafely(BusyIndicatorState state, Func<Task> func, bool throwExceptions = false)
        {
            try
            {
                _busyIndicator.SetState(state);
                await DoRunSafely(func, throwExceptions);
            }
            finally
            {
                _busyIndicator.Stop(state);
            }
        }

        public async Task RunSafely(LoadingManagerState state, Func<CancellationToken, Task> func, bool autoDelay = true, bool throwExceptions = false)
        {
            LoadingInfo info = null;
            try
            {
                _busyIndicator.SetState(state);

                info = _loadingManager.GetLoadingInfo(state);
                // If the previous task for this state was cancelled, the indicator that was just
                // set is stopped again at once.
                if (info.PreviousTaskWasCancelled)
                {
                    _busyIndicator.Stop(state);
                }

                // Waits 500 ms before running the work, but only when the caller allows it and the
                // loading info asks for it.
                if (autoDelay && info.ShouldDelay)
                {
                    await Task.Delay(500);
                }

                // If the token was cancelled by now, for example during the delay, the work is
                // skipped entirely.
                if (!info.Cts.Token.IsCancellationRequested)
                {
                    await DoRunSafely(() => func(info.Cts.Token), throwExceptions);
                }
            }
            finally
            {
                // The indicator is stopped only for runs that were not cancelled.
                if (!info.Cts.IsCancellationRequested)
                {
                    _busyIndicator.Stop(state);
                }

                // Disposes the token source and clears it on the shared LoadingInfo once this run
                // ends.
                if (info?.Cts != null)
                {
                    info.Cts.Dispose();
                    info.Cts = null;
                }
            }
        }

        public async Task RunAndHandleErrors(Func<Task> func)
        {
            await DoRunSafely(func, false);
        }

        /// <summary>
        /// Cancellation and WebException end the call quietly, with no log entry and no message.
        /// Any other exception is logged first. It is then rethrown when throwExceptions is true,
        /// or otherwise kept and shown. On success, HandleError gets null and does nothing.
        /// </summary>
        private async Task DoRunSafely(Func<Task> func, bool throwExceptions)
        {
            Exception exCopy = null;
            try
            {
                await func();
            }
            catch (TaskCanceledException)
            {
                return;
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (WebException)
            {
                return;
            }
            catch (Exception ex)
            {
                _applicationLogger.Error(ex, $"{nameof(ExceptionHandler)}.{nameof(DoRunSafely)}() throws");
                if (throwExceptions)
                {
                    throw;
                }
                exCopy = ex;
            }

            await HandleError(exCopy);
        }

        public async Task RunSafelySave(Func<Task> func, bool throwExceptions = false)
        {
            await RunSafely(BusyIndicatorState.Saving, func, throwExceptions);
        }

        public async Task RunSafelySave(Task saveTask, bool throwExceptions = false)
        {
            // The indicator covers only the awaiting of the given task, which may already be
            // running.
            await RunSafely(BusyIndicatorState.Saving, async () => { await saveTask; }, throwExceptions);
        }

        /// <summary>
        /// The message depends on the exception type, and the order of checks matters.
        /// FaultException&lt;T&gt; derives from FaultException, so the generic faults must be
        /// tested before the plain one. A localized exception becomes its optional Source plus a
        /// space, followed by the translation of the key built from its Error value. A fault with a
        /// localized detail is translated the same way. A fault with an error detail shows that
        /// detail's message. Any other fault shows a generic unknown-error text. All remaining
        /// exceptions show their own Message.
        /// </summary>
        private async Task HandleError(Exception exCopy)
        {
            if (exCopy != null)
            {
                var errorMessage = exCopy.Message;
                if (exCopy is FiberizerLocException)
                {
                    var locEx = (FiberizerLocException)exCopy;
                    errorMessage =
                        (string.IsNullOrEmpty(locEx.Source) ? "" : locEx.Source + " ")
                        + $"IDS_Error_{locEx.Error}".Translate();
                }
                else if (exCopy is FaultException<FiberizerLocError>)
                {
                    errorMessage = $"IDS_Error_{((FaultException<FiberizerLocError>)exCopy).Detail}".Translate();
                }
                else if (exCopy is FaultException<FiberizerError>)
                {
                    errorMessage = ((FaultException<FiberizerError>)exCopy).Detail.Message;
                }
                else if (exCopy is FaultException)
                {
                    errorMessage = Strings.IDS_Error_UnknownError;
                }

                await _messageBoxService.ShowError(errorMessage, Strings.IDS_Error);
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the check fails.
        /// </summary>
        private async Task<bool?> IsLogged()
        {
            try
            {
                var result = await DoIsLogged();
                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Turns the service's event-based call into a task: the handler is attached before the
        /// call starts, and the result is true only when there was no error and the service
        /// answered true.
        /// </summary>
        private Task<bool> DoIsLogged()
        {
            var tcs = new TaskCompletionSource<bool>();
            var authenticationService = IoC.Get<WcfServicesFactory>().CreateAuthenticationServiceClient();
            authenticationService.IsLoggedInCompleted += (sender, args) =>
            {
                tcs.SetResult(args.Error == null && args.Result);
            };
            authenticationService.IsLoggedInAsync();
            return tcs.Task;
        }
    }
}
