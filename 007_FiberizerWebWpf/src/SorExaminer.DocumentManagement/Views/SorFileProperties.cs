/*
 * Presents one trace's header data as localized, categorized rows for a property grid, wrapping
 * the SorFileViewModel passed to the constructor. Every property reads through Data.Data each time
 * it is asked, so nothing is cached here. The setters write straight back into that same object.
 * Any change event from Data.Data other than DataPoints marks the view model dirty and calls
 * Refresh, so the grid re-reads all rows. Because of that refresh, a new refractive index shows up
 * at once in every length computed with it. Rows with only a getter cannot be written through this
 * class.
 */
using System;
using System.ComponentModel;
using Caliburn.Micro;
using C1.WPF.Extended;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.Shared.Infrastructure;
using FiberizerWeb.ViewModels.Files;
using Languages;
using Brasazo.SharedCommons;
using Brasazo.SorExaminer.DocumentManagement;
using Brasazo.SorExaminer.DomainModel.Sor;
using Brasazo.SorExaminer.OtdrDataFormat;
using FiberType = Brasazo.SorExaminer.DomainModel.Sor.FiberType;
using LineStatus = Brasazo.SorExaminer.DomainModel.Sor.LineStatus;
using TraceType = Brasazo.SorExaminer.DomainModel.Sor.TraceType;


namespace Brasazo.SorExaminer.DocumentManagement
{
    public class SorFileProperties : PropertyChangedBase
	{
        /// <summary>
        /// Forwards to the base notification switch, while Browsable(false) keeps the flag out of
        /// the grid.
        /// </summary>
        [Browsable(false)]
        public bool IsNotifying
        {
            get
            {
                return base.IsNotifying;
            }
            set
            {
                base.IsNotifying = value;
            }
        }
        [Browsable(false)]
        public SorFileViewModel Data {get; set;}
        /// <summary>
        /// These strings are the Category keys used on the properties below. Rows are grouped by
        /// whichever of them a property names.
        /// </summary>
        public const string IdentificationCategoryName = "IDS_1_File_info";
		public const string SupplierParametersCategoryName = "IDS_2_Supplier_parameters";
		public const string BrasatorParametersCategoryName = "IDS_3_Brasator_parameters";
		public const string MeasurementParametersCategoryName = "IDS_4_Measurement_parameters";
		public const string EditableParametersCategoryName = "IDS_5_Editable_parameters";
        public const string GeneralParametersCategoryName = "IDS_6_General_parameters";
        public const string InternalParametersCategoryName = "IDS_7_Internal_parameters";

		/// <summary>
		/// Sample data changes (DataPoints) are ignored. Any other change on Data.Data sets IsDirty
		/// and calls Refresh, which notifies for all properties at once, so the grid re-reads every
		/// row.
		/// </summary>
		public SorFileProperties(SorFileViewModel data) {
            Data = data;
            Data.Data.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != "DataPoints")
                {
                    Data.IsDirty = true;
                    this.Refresh();
                }
            };
        }
		[LocalizedDisplay(Name = "IDS_Prop_File_Name", Order = 1, ResourceType = typeof(Strings)), Category(IdentificationCategoryName)]
        public string FileName { get { return Data.Name; } }
		/// <summary>
		/// Treats TimeStampUtc as UTC and converts it to this machine's time zone. For example,
		/// 10:00 UTC shown on a UTC+1 machine reads "… 11:00 (UTC+1)".
		/// </summary>
		[LocalizedDisplay(Name = "IDS_Prop_Date_Time_local", Order = 2, ResourceType = typeof(Strings)), Category(IdentificationCategoryName)]
        public string TimeStamp { get { var dt = new DateTimeOffset(Data.Data.TimeStampUtc, TimeSpan.Zero); return dt.ToLocalTime().ToString("yyyy-MM-dd HH:mm (UTCz)"); } }
        
        [LocalizedDisplay(Name = "IDS_Prop_Date_Time_origin", Order = 2, ResourceType = typeof(Strings)), Category(IdentificationCategoryName)]
        public string LocalTimeStamp { get {
                // A default LocalTimeStamp means no origin-local time is stored, so the row is
                // left empty.
                if (Data.Data.LocalTimeStamp == default(DateTime)) return null;
                var dt = new DateTimeOffset(Data.Data.TimeStampUtc, TimeSpan.Zero);
                // The time zone of the origin is the gap between the stored local clock time and
                // the UTC time. With a local time of 12:00 and a UTC time of 10:00, the offset is
                // +02:00. The DateTimeOffset constructor throws if that gap is not whole minutes
                // or lies outside ±14 hours.
                var timeZone = new DateTimeOffset(Data.Data.LocalTimeStamp, TimeSpan.Zero) - dt;

                // Stamps the local clock time with the derived offset, so the example above prints
                // "… 12:00 (UTC+2)".
                return (new DateTimeOffset(Data.Data.LocalTimeStamp, timeZone)).ToString("yyyy-MM-dd HH:mm (UTCz)"); } }

        [LocalizedDisplay(Name = "IDS_Prop_Supplier_Name", Order = 1, ResourceType = typeof(Strings)), Category(SupplierParametersCategoryName)]
        public string SupplierName { get { return Data.Data.SupplierName; } }
		[LocalizedDisplay(Name = "IDS_Prop_Optical_Module_ID", Order = 2, ResourceType = typeof(Strings)), Category(SupplierParametersCategoryName)]
		public string OpticalModuleId { get { return Data.Data.OpticalModuleId; } }
		[LocalizedDisplay(Name = "IDS_Prop_Optical_Module_SN", Order = 3, ResourceType = typeof(Strings)), Category(SupplierParametersCategoryName)]
		public string OpticalModuleSerialNumber { get { return Data.Data.OpticalModuleSerialNumber; } }
        [LocalizedDisplay(Name = "IDS_Prop_OTDR_Mainframe_ID", Order = 4, ResourceType = typeof(Strings)), Category(SupplierParametersCategoryName)]
        public string OtdrMainframeId { get { return Data.Data.OtdrMainframeId; } }
		[LocalizedDisplay(Name = "IDS_Prop_OTDR_Mainframe_SN", Order = 5, ResourceType = typeof(Strings)), Category(SupplierParametersCategoryName)]
		public string OtdrMainframeSerialNumber { get { return Data.Data.OtdrMainframeSerialNumber; } }
		[LocalizedDisplay(Name = "IDS_Prop_Software_Revision", Order = 6, ResourceType = typeof(Strings)), Category(SupplierParametersCategoryName)]
		public string SoftwareRevision { get { return Data.Data.SoftwareRevision; } }
		[LocalizedDisplay(Name = "IDS_Prop_Other", Order = 7, ResourceType = typeof(Strings)), Category(SupplierParametersCategoryName)]
		public string Other { get { return Data.Data.Other; } }

		/// <summary>
		/// Converted with ToLen using the current RefractionIndex, so editing the refractive index
		/// changes this value after the refresh.
		/// </summary>
		[LocalizedDisplay(Name = "IDS_Prop_Front_Panel_Offset", Order = 0, ResourceType = typeof(Strings)),DisplayFormat(DataFormatString = "F5"), Category(MeasurementParametersCategoryName)]
        public double FrontPanelOffset { get { return Data.Data.FrontPanelOffset.ToLen(RefractionIndex); } }
        [LocalizedDisplay(Name = "IDS_Prop_Actual_WaveLength_nm", Order = 1, ResourceType = typeof(Strings)),DisplayFormat(DataFormatString = "F1"), Category(MeasurementParametersCategoryName)]
        public double ActualWavelength
        {
            get {
                // A laser frequency within 1e-10 of zero counts as absent, and the stored
                // wavelength is shown. Otherwise the wavelength is computed from the frequency
                // with SorMath.GHzToNm, so the frequency takes precedence when both are present.
                return Math.Abs(Data.Data.LaserFrequency) < 1e-10 ? 
                    Data.Data.ActualWavelength : 
                    SorMath.GHzToNm(Data.Data.LaserFrequency);
            }
        }
        [LocalizedDisplay(Name = "IDS_Prop_Nominal_WaveLength_nm", Order = 2, ResourceType = typeof(Strings)),DisplayFormat(DataFormatString = "F0"), Category(MeasurementParametersCategoryName)]
        public double NominalWavelength { get { return Data.Data.NominalWavelength; } }
        /// <summary>
        /// Cast directly rather than passed through ToLen, so unlike the rows around it this value
        /// does not depend on the refractive index.
        /// </summary>
        [LocalizedDisplay(Name = "IDS_Prop_Acquisition_Range", Order = 3, ResourceType = typeof(Strings)), DisplayFormat(DataFormatString = "F5"), Category(MeasurementParametersCategoryName)]
        public double AcquisitionRangeDistance { get { return (double)Data.Data.AcquisitionRangeDistance; } }
        [LocalizedDisplay(Name = "IDS_Prop_First_data_point", Order = 4, ResourceType = typeof(Strings)), DisplayFormat(DataFormatString = "F3"), Category(MeasurementParametersCategoryName)]
        public double AcquisitionOffset { get { return (double)Data.Data.AcquisitionOffsetDistance; } }
        /// <summary>
        /// This row and the next two take a value from Data.Data and convert it with ToLen using
        /// the current RefractionIndex.
        /// </summary>
        [LocalizedDisplay(Name = "IDS_Prop_Last_data_point", Order = 5, ResourceType = typeof(Strings)), DisplayFormat(DataFormatString = "0.#####"), Category(MeasurementParametersCategoryName)]
        public double DistanceAcquired { get { return Data.Data.GetDistanceAcquired().ToLen(RefractionIndex); } }
        [LocalizedDisplay(Name = "IDS_Prop_Distance_Range", Order = 6, ResourceType = typeof(Strings)), DisplayFormat(DataFormatString = "F5"), Category(MeasurementParametersCategoryName)]
        public double DistanceRange { get { return Data.Data.GetDistanceRange().ToLen(RefractionIndex); } }
        [LocalizedDisplay(Name = "IDS_Prop_Sampling_Resolution", Order = 7, ResourceType = typeof(Strings)), Category(MeasurementParametersCategoryName)]
        public double SamplingResoulution { get { return Data.Data.GetSamplingResolution().ToLen(RefractionIndex); } }
        [LocalizedDisplay(Name = "IDS_Prop_Pulse_Width_ns", Order = 8, ResourceType = typeof(Strings)), DisplayFormat(DataFormatString = "F0"), Category(MeasurementParametersCategoryName)]
        public double PulseWidth { get { return Data.Data.FixedParametersPulseWidth; } }
        [LocalizedDisplay(Name = "IDS_Prop_Averaging_Time_s", Order = 9, ResourceType = typeof(Strings)), DisplayFormat(DataFormatString = "F0"), Category(MeasurementParametersCategoryName)]
        public double AveragingTime { get { return Data.Data.AveragingTime; } }  // seconds
        [LocalizedDisplay(Name = "IDS_Prop_Number_of_Averages", Order = 10, ResourceType = typeof(Strings)), Category(MeasurementParametersCategoryName)]
        public int NumberOfAverages { get { return Data.Data.NumberOfAverages; } }
        /// <summary>
        /// Chooses "DZ" when IsHighResolution is set and "DR" otherwise. These two labels are not
        /// translated, unlike the test mode labels.
        /// </summary>
        [LocalizedDisplay(Name = "IDS_Prop_Receiver_Mode", Order = 11, ResourceType = typeof(Strings)), Category(MeasurementParametersCategoryName)]
        public string ReceiverMode { get { return Data.Data.IsHighResolution ? "DZ" : "DR"; } }
        [LocalizedDisplay(Name = "IDS_Prop_Test_Mode", Order = 12, ResourceType = typeof(Strings)), Category(MeasurementParametersCategoryName)]
        public string TestMode { get { return Data.Data.IsAutoParameters ? "Auto".Translate() : "Manual".Translate(); } }
        /// <summary>
        /// Null when the frequency is within 1e-10 of zero, which leaves the cell empty. Otherwise
        /// the stored value is divided by 1000, so 193100 displays as 193.10 with the F2 format.
        /// </summary>
        [LocalizedDisplay(Name = "IDS_Prop_Laser_Frequency", Order = 13, ResourceType = typeof(Strings)), DisplayFormat(DataFormatString = "F2"), Category(MeasurementParametersCategoryName)]
        public double? LaserFrequency { get { return Math.Abs(Data.Data.LaserFrequency) < 1e-10 ? (double?)null : Data.Data.LaserFrequency / 1000; } }
		/// <summary>
		/// One of the two editable numeric rows. Writing it changes Data.Data, and the resulting
		/// change event refreshes every row whose length depends on this index.
		/// </summary>
		[LocalizedDisplay(Name = "IDS_Prop_Refractive_Index", Order = 1, ResourceType = typeof(Strings)), DisplayFormat(DataFormatString = "F4"), Category(EditableParametersCategoryName)]
		public double RefractionIndex { 
            get { return Data.Data.RefractionIndex; }
            set { Data.Data.RefractionIndex = value; }
        }
		[LocalizedDisplay(Name = "IDS_Prop_Backscattering_coef_dB", Order = 2, ResourceType = typeof(Strings)), DisplayFormat(DataFormatString = "F1"), Category(EditableParametersCategoryName)]
		public double BackscatterCoefficient {
            get { return Data.Data.BackscatterCoefficient; }
            // The grid's double is converted to Db before it is stored.
            set { Data.Data.BackscatterCoefficient = (Db)value; }
        }

        /// <summary>
        /// The identification fields in this category read and write Data.Data directly. No checks
        /// are made, so a null or empty string is stored as given.
        /// </summary>
        [LocalizedDisplay(Name = "IDS_Prop_Job", Order = 1, ResourceType = typeof(Strings)), Category(GeneralParametersCategoryName)]
        public string Job { get { return Data.Data.Job; } set { Data.Data.Job = value; } }
        [LocalizedDisplay(Name = "IDS_Prop_Cable", Order = 2, ResourceType = typeof(Strings)), Category(GeneralParametersCategoryName)]
        public string Cable { get { return Data.Data.CableId; } set { Data.Data.CableId = value; } }
        [LocalizedDisplay(Name = "IDS_Prop_Fiber", Order = 3, ResourceType = typeof(Strings)), Category(GeneralParametersCategoryName)]
        public string Fiber { get { return Data.Data.FiberId; } set { Data.Data.FiberId = value; } }
        [LocalizedDisplay(Name = "IDS_Prop_Trace", Order = 4, ResourceType = typeof(Strings)), Category(GeneralParametersCategoryName)]
        public string Group { get { return Data.Data.Group; } set { Data.Data.Group = value; } }
        /// <summary>
        /// FiberType, LineStatus and TraceType are the domain-model enums named by the using
        /// aliases at the top of the file, not the like-named types in OtdrDataFormat.
        /// </summary>
        [LocalizedDisplay(Name = "IDS_Prop_Fiber_Type", Order = 5, ResourceType = typeof(Strings)), Category(GeneralParametersCategoryName)]
        public FiberType FiberType { get { return Data.Data.FiberType; } set { Data.Data.FiberType = value; } }
        [LocalizedDisplay(Name = "IDS_Prop_Originating_Location", Order = 6, ResourceType = typeof(Strings)), Category(GeneralParametersCategoryName)]
        public string OriginatingLocation { get { return Data.Data.OriginatingLocation; } set { Data.Data.OriginatingLocation = value; } }
        [LocalizedDisplay(Name = "IDS_Prop_Terminating_Location", Order = 7, ResourceType = typeof(Strings)), Category(GeneralParametersCategoryName)]
        public string TerminatingLocation { get { return Data.Data.TerminatingLocation; } set { Data.Data.TerminatingLocation = value; } }
        [LocalizedDisplay(Name = "IDS_Prop_Fiber_Status", Order = 8, ResourceType = typeof(Strings)), Category(GeneralParametersCategoryName)]
        public LineStatus LineStatus { get { return Data.Data.LineStatus; } set { Data.Data.LineStatus = value; } }
        [LocalizedDisplay(Name = "IDS_Prop_Trace_Type", Order = 9, ResourceType = typeof(Strings)), Category(GeneralParametersCategoryName)]
        public TraceType TraceType { get { return Data.Data.TraceType; } set { Data.Data.TraceType = value; } }
        [LocalizedDisplay(Name = "IDS_Prop_Cable_Code", Order = 10, ResourceType = typeof(Strings)), Category(GeneralParametersCategoryName)]
        public string CableCode { get { return Data.Data.CableCode; } set { Data.Data.CableCode = value; } }
        [LocalizedDisplay(Name = "IDS_Prop_Operator", Order = 11, ResourceType = typeof(Strings)), Category(GeneralParametersCategoryName)]
        public string Operator { get { return Data.Data.Operator; } set { Data.Data.Operator = value; } }
        [LocalizedDisplay(Name = "IDS_Prop_Comment", Order = 12, ResourceType = typeof(Strings)), Category(GeneralParametersCategoryName)]
        public string Comment { get { return Data.Data.Comment; } set { Data.Data.Comment = value; } }
        [LocalizedDisplay(Name = "IDS_Prop_Measurement_Direction", Order = 13, ResourceType = typeof(Strings)), Category(GeneralParametersCategoryName)]
        public MeasurementDirection MeasurementDirection { get { return Data.Data.MeasurementDirection; } set { Data.Data.MeasurementDirection = value; } }


        /// <summary>
        /// Read-only values taken as they are from Data.Data.
        /// </summary>
        [LocalizedDisplay(Name = "IDS_BrasatorPlatformSerialNumber", Order = 1, ResourceType = typeof(Strings)), Category(BrasatorParametersCategoryName)]
        public string BrasatorPlatformSerialNumber { get { return Data.Data.BrasatorPlatformSerialNumber; } }
        [LocalizedDisplay(Name = "IDS_BrasatorModuleSerialNumber", Order = 1, ResourceType = typeof(Strings)), Category(BrasatorParametersCategoryName)]
        public string BrasatorModuleSerialNumber { get { return Data.Data.BrasatorModuleSerialNumber; } }
        [LocalizedDisplay(Name = "IDS_BrasatorPlatformName", Order = 1, ResourceType = typeof(Strings)), Category(BrasatorParametersCategoryName)]
        public string BrasatorPlatformName { get { return Data.Data.BrasatorPlatformName; } }
        [LocalizedDisplay(Name = "IDS_BrasatorModuleName", Order = 1, ResourceType = typeof(Strings)), Category(BrasatorParametersCategoryName)]
        public string BrasatorModuleName { get { return Data.Data.BrasatorModuleName; } }


        /// <summary>
        /// These rows read from Data.Data.HiddenSorDataInfo, so a null HiddenSorDataInfo makes each
        /// getter throw a NullReferenceException. Apart from SNR, the values arrive as text and are
        /// shown without any formatting.
        /// </summary>
        [LocalizedDisplay(Name = "IDS_Temperature_degree", Order = 1, ResourceType = typeof(Strings)), Category(GeneralParametersCategoryName)]
        public string TemperatureDegree { get { return Data.Data.HiddenSorDataInfo.TemperatureDegree; } }
        [LocalizedDisplay(Name = "IDS_Power_offset", Order = 2, ResourceType = typeof(Strings)), Category(GeneralParametersCategoryName)]
        public string PowerOffset { get { return Data.Data.HiddenSorDataInfo.PowerOffset; } }
        [LocalizedDisplay(Name = "IDS_Zero_noise", Order = 3, ResourceType = typeof(Strings)), Category(GeneralParametersCategoryName)]
        public string ZeroNoise { get { return Data.Data.HiddenSorDataInfo.ZeroNoise; } }
        [LocalizedDisplay(Name = "IDS_APD_PWM_tune", Order = 4, ResourceType = typeof(Strings)), Category(GeneralParametersCategoryName)]
        public string ApdPwmTune { get { return Data.Data.HiddenSorDataInfo.ApdPwmTune; } }
        [LocalizedDisplay(Name = "IDS_Linear_factor", Order = 5, ResourceType = typeof(Strings)), Category(GeneralParametersCategoryName)]
        public string LinearFactor {get { return Data.Data.HiddenSorDataInfo.LinearFactor; } }
        /// <summary>
        /// The only numeric value in this group, shown with two decimals.
        /// </summary>
        [LocalizedDisplay(Name = "SNR", Order = 6, ResourceType = typeof(Strings)), DisplayFormat(DataFormatString = "F2"), Category(GeneralParametersCategoryName)]
        public double SNR {get { return Data.Data.HiddenSorDataInfo.SNR; }}
    }
}
