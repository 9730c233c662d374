using System.Collections.Generic;
using SchemeEditorShared.V1;

namespace FiberizerShared
{
	/// <summary>The user's settings: the OTDR and OLTS pass/fail thresholds, the page size of the file lists, whether the samples were made.</summary>
	public class UserSettingsData
	{
		public const int DefaultPageSize = 48;

		public UserSettingsData()
		{
		}

		/// <summary>A new user's settings (the local database stores them as XML, UserSetting.DataXml).</summary>
		public UserSettingsData(bool withDefaults)
		{
			if (withDefaults)
				PageSize = DefaultPageSize;
		}

		public bool SamplesWasCreated { get; set; }
		public int PageSize { get; set; }

		public bool EnableOtdrPassFail { get; set; }
		public bool PassFailUseDefaults { get; set; }
		public bool PassFailConnectorLossActive { get; set; }
		public bool PassFailSpliceLossActive { get; set; }
		public bool PassFailReflectanceActive { get; set; }
		public bool PassFailAttenuationActive { get; set; }
		public bool PassFailTotalLossActive { get; set; }
		public bool PassFailTotalORLActive { get; set; }
		public bool PassFailFiberLengthActive { get; set; }

		/// <summary>OTDR thresholds by wavelength (nm).</summary>
		public SerializableDictionary<int, PassFailOtdrThresholds> PassFailOtdrThresholds { get; set; } = new SerializableDictionary<int, PassFailOtdrThresholds>();

		public bool EnableOltsPassFail { get; set; }

		/// <summary>The thresholds of the three analysis modes (null: not set yet).</summary>
		public AnalyzeThresholds DefaultAnalyzeThresholds { get; set; }
		public AnalyzeThresholds DefaultTightAnalyzeThresholds { get; set; }
		public AnalyzeThresholds CustomAnalyzeThresholds { get; set; }

		/// <summary>The defaults the settings fall back to.</summary>
		public static readonly UserSettingsData Default = CreateDefault();

		private static UserSettingsData CreateDefault()
		{
			var defaults = new UserSettingsData(true)
			{
				DefaultAnalyzeThresholds = new AnalyzeThresholds { EventLoss = 0.05, Reflectance = -65, EndOfFiber = 3 },
				DefaultTightAnalyzeThresholds = new AnalyzeThresholds { EventLoss = 0.02, Reflectance = -72, EndOfFiber = 3 },
				CustomAnalyzeThresholds = new AnalyzeThresholds { EventLoss = 0.05, Reflectance = -65, EndOfFiber = 3 }
			};
			defaults.SetOtdrDefaults();
			return defaults;
		}

		/// <summary>OLTS thresholds by wavelength.</summary>
		public SerializableDictionary<string, OltsThreshold> OltsThresholds { get; set; } = new SerializableDictionary<string, OltsThreshold>();

		public double PassFailOltsORLThreshold { get; set; }
		public double PassFailBidirLossThreshold { get; set; }

		/// <summary>The default OTDR thresholds (the usual limits of connector and splice loss and of reflectance) for every
		/// wavelength, with those checks on.</summary>
		public void SetOtdrDefaults()
		{
			foreach (var wavelength in new[] { 850, 1270, 1300, 1310, 1490, 1550, 1577, 1625, 1650 })
				PassFailOtdrThresholds[wavelength] = new PassFailOtdrThresholds { ConnectorLoss = 0.75, SpliceLoss = 0.3, Reflectance = -35 };
			PassFailConnectorLossActive = PassFailSpliceLossActive = PassFailReflectanceActive = true;
		}
	}

	/// <summary>OTDR pass/fail thresholds of a wavelength: greatest losses (dB), reflectance (dB), attenuation (dB/km), ORL (dB); least fibre length (km).</summary>
	public class PassFailOtdrThresholds
	{
		public double ConnectorLoss { get; set; }
		public double SpliceLoss { get; set; }
		public double Reflectance { get; set; }
		public double Attenuation { get; set; }
		public double TotalLoss { get; set; }
		public double TotalOrl { get; set; }
		public double FiberLenght { get; set; }
	}

	/// <summary>OLTS pass/fail thresholds of a wavelength.</summary>
	public class OltsThreshold
	{
		public ThresholdMinMax LossThreshold { get; set; } = new ThresholdMinMax();
		public ThresholdMinMax PowerThreshold { get; set; } = new ThresholdMinMax();
		public Threshold OrlThreshold { get; set; } = new Threshold();
	}

	public class ThresholdMinMax
	{
		public Threshold Min { get; set; } = new Threshold();
		public Threshold Max { get; set; } = new Threshold();
	}

	public class Threshold
	{
		public bool IsEnabled { get; set; }
		public double Value { get; set; }
	}

	/// <summary>Analysis thresholds: event loss (dB), reflectance (dB), end of fibre (dB); UseDefaults takes Default's.</summary>
	public class AnalyzeThresholds
	{
		public bool UseDefaults { get; set; }
		public double EventLoss { get; set; }
		public double Reflectance { get; set; }
		public double EndOfFiber { get; set; }
	}
}
