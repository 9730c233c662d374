/*
 * Declares the pass/fail threshold contracts for two kinds of measurement: OTDR results, keyed by
 * an integer wavelength, and OLTS results, keyed by a wavelength string. Each checker has an
 * evaluation method, an enabled flag and a settings object that holds the limits and per-check
 * switches. The notifying variants add change notification and an update property to the checkers.
 */
using System.Collections.Generic;
using System.ComponentModel;
using FiberizerShared;

namespace Brasazo.SorExaminer.EventsTable
{
	public interface INotifyOltsThresholdChecker : IOltsThresholdChecker, INotifyPropertyChanged
	{
		object OltsThresholdsUpdated { get; set; }
	}

	public interface INotifyOtdrThresholdChecker : IOtdrThresholdChecker, INotifyPropertyChanged
	{
		object ThresholdUpdated { get; set; }
	}

	public enum OtdrThresholdMode
	{
		SpliceLoss,
		Reflectance,
		Attenuation,
		TotalLoss,
		TotalOrl,
		FiberLenght,
		/// <summary>
		/// Alias members share the value of the member they name, so Event equals SpliceLoss. A
		/// switch cannot have separate cases for an alias and its base member, since they are
		/// duplicate labels.
		/// </summary>
		Event = SpliceLoss,
		SpanDistance = FiberLenght,
		SpanLoss = TotalLoss,
		OpticalReturnLoss = TotalOrl,
		Length = FiberLenght,
		Loss = TotalLoss
	}

	public enum OltsThresholdMode
	{
		Loss,
		Orl,
		Power,
		/// <summary>
		/// InsertionLoss, OpticalReturnLoss and ReferencePower equal Loss, Orl and Power (0, 1 and
		/// 2).
		/// </summary>
		InsertionLoss = Loss,
		OpticalReturnLoss = Orl,
		ReferencePower = Power
	}

	public interface IOltsThresholdChecker
	{
		bool? IsPassOlts(OltsThresholdMode mode, double? value, string wavelen);
		bool IsEnabledForOlts { get; }
		IOltsThresholdCheckerSettings CheckerSettings { get; }
	}

	public interface IOltsThresholdCheckerSettings
	{
		bool EnableOltsPassFail { get; }

		Dictionary<string, OltsThreshold> GetOltsThresholds();

		void SetOltsThresholds(KeyValuePair<string, OltsThreshold>[] value);

		bool HasOltsThreshold(string wavelen);

		OltsThreshold GetOltsThreshold(string wavelen);

		double GetOltsORLThreshold();

		void SetOltsORLThreshold(double value);

		double GetBidirLossThreshold();

		void SetBidirLossThreshold(double value);

		object OltsThresholdsUpdated { get; set; }

		object SettingsInitialized { get; set; }
	}

	public interface IOtdrThresholdChecker
	{
		/// <summary>
		/// isReflective defaults to false, so callers may leave it out for non-reflective events.
		/// </summary>
		bool IsPass(OtdrThresholdMode mode, bool? isEventInSpan, double? value, int wavelen, bool isEndOfFiber, bool isReflective = false);
		bool IsEnabledForOtdr { get; }
		IOtdrThresholdCheckerSettings ChekerSettings { get; }
	}

	public interface IOtdrThresholdCheckerSettings
	{
		bool EnableOtdrPassFail { get; }
		bool ConnectorLossActive { get; }
		bool SpliceLossActive { get; }
		bool ReflectanceActive { get; }
		bool AttenuationActive { get; }
		bool TotalLossActive { get; }
		bool TotalORLActive { get; }
		bool FiberLengthActive { get; }

		double GetConnectorLoss(int wavelen);
		double GetSpliceLoss(int wavelen);
		double GetReflectance(int wavelen);
		double GetAttenuation(int wavelen);
		double GetTotalLoss(int wavelen);
		double GetTotalOrl(int wavelen);
		double GetFiberLenght(int wavelen);
	}


}
