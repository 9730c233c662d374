/*
 * Runs a full trace generation. It obtains the OTDR and measurement parameters from a
 * ConfigureMeasurementParametersTask, then shows a dialog that performs the measurement and
 * returns its Tl1ServiceResult. The measurement properties only forward to that task, so they must
 * be set before RunAsync.
 */
using FiberizerApi.Shared.Models;
using FiberizerWeb.LorvarelService;
using FiberizerWeb.ViewModels;
using FiberizerWeb.ViewModels.Dialogs;
using System;
using System.Threading.Tasks;
using static FiberizerWeb.ViewModels.Dialogs.GenerateTraceFullDialogViewModel;

namespace FiberizerWeb.Tasks {
	public class GenerateTraceFullTask {
		public GenerateTraceFullTask(Caliburn.Micro.IWindowManager windowManager,
				ProjectToolbarViewModel projectToolbarViewModel,
				ConfigureMeasurementParametersTask configureMeasurementParametersTask) {
			_windowManager = windowManager;
			_projectToolbarViewModel = projectToolbarViewModel;
			ConfigureMeasurementParametersTask = configureMeasurementParametersTask;
		}

		public ConfigureMeasurementParametersTask ConfigureMeasurementParametersTask { get; }

		public ApiFiberType ProtoFiber {
			get => ConfigureMeasurementParametersTask.ProtoFiber;
			set => ConfigureMeasurementParametersTask.ProtoFiber = value;
		}

		public string ProposedFileName {
			get => ConfigureMeasurementParametersTask.ProposedFileName;
			set => ConfigureMeasurementParametersTask.ProposedFileName = value;
		}

		public string HeaderSuffix {
			get => ConfigureMeasurementParametersTask.HeaderSuffix;
			set => ConfigureMeasurementParametersTask.HeaderSuffix = value;
		}

		public Guid CableInstanceFileId {
			get => ConfigureMeasurementParametersTask.CableInstanceFileId;
			set => ConfigureMeasurementParametersTask.CableInstanceFileId = value;
		}

		public string FiberKey {
			get => ConfigureMeasurementParametersTask.FiberKey;
			set => ConfigureMeasurementParametersTask.FiberKey = value;
		}

		/// <summary>
		/// Distinguishes two early exits: a null result is reported as WasCancelled, while a
		/// missing parameter collection is reported as IsOk false. Only when both are present does
		/// the dialog run.
		/// </summary>
		public async Task<Tl1ServiceResult> RunAsync() {
			MeasurementParametersAndData measurementParametersAndData = await ConfigureMeasurementParametersTask.GetMeasurementParametersAsync();

			if (measurementParametersAndData == null) {
				return new Tl1ServiceResult { WasCancelled = true };
			}
			if (measurementParametersAndData.MeasurementParametersCollection == null) {
				return new Tl1ServiceResult { IsOk = false };
			}

			return await RunTl1ServiceAsync(measurementParametersAndData);
		}

		#region Private methods

		/// <summary>
		/// Copies the parameters into the dialog along with the project selected at call time and
		/// this task's file id and fiber key. It waits for the dialog to close and returns whatever
		/// Result the dialog set.
		/// </summary>
		private async Task<Tl1ServiceResult> RunTl1ServiceAsync(MeasurementParametersAndData measurementParametersAndData) {
			GenerateTraceFullDialogViewModel traceForCableInstanceDialogVm = new GenerateTraceFullDialogViewModel {
				ResultingSorName = measurementParametersAndData.SorName,
				MeasurementParametersCollection = measurementParametersAndData.MeasurementParametersCollection,
				OtdrId = measurementParametersAndData.OtdrId,
				ProjectId = _projectToolbarViewModel.SelectedProject.Id,
				CableInstanceFileId = CableInstanceFileId,
				FiberKey = FiberKey,
			};

			await _windowManager.ShowDialogAsync(traceForCableInstanceDialogVm);

			return traceForCableInstanceDialogVm.Result;
		}

		#endregion

		#region Private fields

		private readonly Caliburn.Micro.IWindowManager _windowManager;
		private readonly ProjectToolbarViewModel _projectToolbarViewModel;
		#endregion
	}
}
