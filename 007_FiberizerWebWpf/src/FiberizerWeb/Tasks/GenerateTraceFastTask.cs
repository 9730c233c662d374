/*
 * Runs a continuous fast-measurement loop against the TL1 service hub and publishes each returned
 * trace to the cable instance view. RunAsync gets measurement parameters from the configure task,
 * initializes the hub, sends the first parameter set once, then keeps asking for fast measurements
 * until Stop cancels the shared token source. Each non-null result is unzipped, parsed as SOR data
 * and wrapped in a fast-mode trace document. An "exception" message pushed by the hub is stored
 * and, on failure, replaces the local exception text.
 */
using FiberizerApi.Shared.Models;
using FiberizerWeb.DocumentManagement.Documents;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.LorvarelService;
using FiberizerWeb.Utils;
using FiberizerWeb.ViewModels;
using FiberizerWeb.ViewModels.Files;
using Microsoft.AspNet.SignalR.Client;
using Brasazo.SorExaminer.DomainModel.Sor;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace FiberizerWeb.Tasks {
	public class GenerateTraceFastTask {
		/// <summary>
		/// These five properties keep no state of their own; they read and write the configure
		/// task, so its parameter lookup sees the values.
		/// </summary>
		public ApiFiberType ProtoFiber {
			get => _configureMeasurementParametersTask.ProtoFiber;
			set => _configureMeasurementParametersTask.ProtoFiber = value;
		}

		public string ProposedFileName {
			get => _configureMeasurementParametersTask.ProposedFileName;
			set => _configureMeasurementParametersTask.ProposedFileName = value;
		}

		public string HeaderSuffix {
			get => _configureMeasurementParametersTask.HeaderSuffix;
			set => _configureMeasurementParametersTask.HeaderSuffix = value;
		}

		public Guid CableInstanceFileId {
			get => _configureMeasurementParametersTask.CableInstanceFileId;
			set => _configureMeasurementParametersTask.CableInstanceFileId = value;
		}

		public string FiberKey {
			get => _configureMeasurementParametersTask.FiberKey;
			set => _configureMeasurementParametersTask.FiberKey = value;
		}

		public Guid ProjectId { get; set; }
		public DocumentManagement.Documents.CableInstanceViewModel CableInstanceViewModel { get; set; }
		public Action<long> UpdateTl1ServiceTimeMs { get; set; }

		public GenerateTraceFastTask(Infrastructure.Tl1ServiceHubWrapper tl1ServiceHubWrapper,
			ConfigureMeasurementParametersTask configureMeasurementParametersTask,
			ProjectToolbarViewModel projectToolbarViewModel) {
			_tl1ServiceHub = tl1ServiceHubWrapper;
			_configureMeasurementParametersTask = configureMeasurementParametersTask;
			// Taken once here, so a project selected later is not picked up unless ProjectId is
			// set again.
			ProjectId = projectToolbarViewModel.SelectedProject.Id;
		}

		public async Task RunAsync() {
			try {
				SilverlightStopwatch sw = new SilverlightStopwatch();
				_cancellationTokenSource = new CancellationTokenSource(); // before the first wait, so that Stop reaches this run

				MeasurementParametersAndData measurementParametersAndData = await _configureMeasurementParametersTask.GetMeasurementParametersAsync();
				// A null result ends the run before any hub call and turns fast mode off on the UI
				// thread.
				if (measurementParametersAndData == null) {
					App.Current.DispatcherBeginInvoke(() => {
						if (CableInstanceViewModel != null)
							CableInstanceViewModel.IsFastModeOn = false;
					});
					return;
				}

				_tl1ServiceHub.ProjectId = ProjectId;
				_tl1ServiceHub.OtdrId = measurementParametersAndData.OtdrId;

				await _tl1ServiceHub.InitializeAsync();
				InitSignalRSubscriptions();

				// Only the first parameter set is sent, and only once; every loop iteration reuses
				// it on the hub side.
				await _tl1ServiceHub.HubProxy.Invoke("SetOtdrParameters",
					measurementParametersAndData.MeasurementParametersCollection.First());

				while (!_cancellationTokenSource.IsCancellationRequested) {
					sw.Start();

					byte[] zippedFileBody = await _tl1ServiceHub.HubProxy.Invoke<byte[]>("RunAndGetFastMeasurement");
					// A measurement that returns after Stop is dropped rather than published.
					if (_cancellationTokenSource.IsCancellationRequested)
						break;

					if (zippedFileBody != null) {
						Handle(zippedFileBody);
						UpdateTl1ServiceTimeMs(sw.ElapsedMilliseconds);
					}
					else {
						await Task.Delay(TimeSpan.FromSeconds(1));    // Pause if result is empty
					}

					// Reset stops and zeroes the stopwatch, so each Start times only the next
					// call; after an empty result no time is reported.
					sw.Reset();
				}
			}
			catch (Exception ex) {
				// A message the hub pushed through the "exception" event takes precedence over the
				// local error text.
				if (!string.IsNullOrEmpty(_exceptionMessage))
					throw new Exception(_exceptionMessage);
				throw new Tl1ServiceHubException(ex.Message);
			}
			finally {
				DisposeOfSignalRSubscriptions();
			}
		}

		public void Stop() {
			if (_cancellationTokenSource != null) {
				_cancellationTokenSource.Cancel();
				DisposeOfSignalRSubscriptions();
				CableInstanceViewModel = null;
			}
		}

		private void Handle(byte[] zippedFileBody) {
			SorData sorData;
			// The hub returns a zipped SOR file, which is unzipped and parsed from memory.
			using (MemoryStream ms = new MemoryStream(ZipUtility.Unzip(zippedFileBody))) {
				sorData = Brasazo.SorExaminer.SorPersist.Load(ms, false);
			}

			SingleTraceDocumentViewModel document = SingleTraceDocumentViewModel.Create(new SorFileViewModel {
				Data = sorData,
				Name = Languages.Strings.IDS_Fast_sorFile_text
			}, skipInputContextCreating: false);

			document.IsFastModeOn = true;

			// Stop clears this view model, so a result handled after Stop is not shown.
			if (CableInstanceViewModel != null)
				CableInstanceViewModel.FastModeResult = document;
		}

		private void InitSignalRSubscriptions() {
			// The handler only records the text; RunAsync reads it in its catch block.
			_onException = _tl1ServiceHub.HubProxy.On<string>("exception", (ex) => {
				_exceptionMessage = ex;
			});
		}

		private void DisposeOfSignalRSubscriptions() {
			// Null when Stop runs before the hub subscription has been made.
			if (_onException != null) {
				_onException.Dispose();
			}
		}

		#region Private fields

		private readonly Infrastructure.Tl1ServiceHubWrapper _tl1ServiceHub;
		private readonly ConfigureMeasurementParametersTask _configureMeasurementParametersTask;
		private CancellationTokenSource _cancellationTokenSource;
		private string _exceptionMessage;

		private IDisposable _onException;
		#endregion
	}
}
