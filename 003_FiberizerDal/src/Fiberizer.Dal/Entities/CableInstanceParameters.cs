/*
 * Data contracts for a cable instance: creation details, plus measurements per fiber under string
 * keys. Each fiber measurement holds measurements per wavelength, and each of those names a SOR
 * file id with its derived numbers.
 */
namespace FiberizerWeb.Site.DataAccessLayer.Entities
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	[DataContract]
	public class CableInstanceParameters
	{
		[DataMember]
		public CreationParameters CreationParameters { get; set; }

		[DataMember]
		public Dictionary<string, FiberMeasurement> FiberMeasurements { get; set; }
	}

	[DataContract]
	public class CreationParameters
	{
		[DataMember]
		public string ContractId { get; set; }

		[DataMember]
		public string ContainerId { get; set; }

		[DataMember]
		public string Customer { get; set; }

		[DataMember]
		public string SerialNumber { get; set; }

		[DataMember]
		public double Length { get; set; }

		[DataMember]
		public double EventLossThreshold { get; set; }

		[DataMember]
		public string AdditionalInformation { get; set; }

		[DataMember]
		public DateTime CreationDateTime { get; set; }

		[DataMember]
		public string Creator { get; set; }

		[DataMember]
		public Guid? SelectedReportId { get; set; }
	}

	[DataContract]
	public class WavelengthMeasurement
	{
		[DataMember]
		public Guid SorFileId { get; set; }

		[DataMember]
		public SorFileDerivedNumbers SorFileDerivedNumbers { get; set; }
	}

	[DataContract]
	public class FiberMeasurement
	{
		[DataMember]
		public Guid ProtoFiberId { get; set; }

		[DataMember]
		public string Operator { get; set; }

		/// <summary>
		/// Keys are double wavelength values, so a lookup must use exactly the stored number.
		/// </summary>
		[DataMember]
		public Dictionary<double, WavelengthMeasurement> WavelengthMeasurements { get; set; }
	}
}
