/*
 * Declares value sets for trace records: line status, landmarks, event kinds, loss techniques,
 * distance units, fiber types, trace types, coordinate spaces and approximation modes. Several
 * enums give extra names to existing values, so different names can compare equal.
 */
using Fiberizer.Common;

namespace Brasazo.SorExaminer.DomainModel.Sor
{
	public enum LineStatus
	{
		AsBuilt,
		AsRepaired,
		Other
	}

	public enum LandmarkCode
	{
		/// <summary>
		/// Members take implicit values counting up from zero, so default(LandmarkCode) is Other.
		/// </summary>
		Other,
		Bridge,
		CentralOffice,
		Coupler,
		FiberDistributingFrame,
		HostDigitalTerminal,
		HeadEnd,
		Handhole,
		Manhole,
		NaturalBarrier,
		OpticalNode,
		OpticalNetworkUnit,
		Pole,
		PowerLine,
		RoadCrossing,
		RemoteTerminal,
		CableSlackLoop,
		Tower,
		TransitionSplice,
		WiringCloset,
		WavelengthDivisionMultiplexer
	}

	public enum EventStatus
	{
		BeginOfFiber,
		Reflective,
		SpliceLoss,
		SpliceGain,
		EndOfFiber,
		UndeterminedEnd,
		Segment,
		MergedEvent,
		Unknown,
	}

	public enum LossMeasurementTechnique
	{
		Other,
		TwoPoint,
		LeastSquares,
		OneLine,
		OnePointLsReverse,
		/// <summary>
		/// The aliases share values: TwoMarkers is 1, OneMarker is 3 and OnePointLsAuto is 2. A
		/// switch therefore cannot hold case labels for both an alias and the member it names.
		/// </summary>
		TwoMarkers = TwoPoint,
		OneMarker = OneLine,
		OnePointLsAuto = LeastSquares,
	}

	public enum UnitOfDistance
	{
		Kilometers,
		Meters,
		Feet,
		Kilofeet,
		Miles,
		/// <summary>
		/// Kilometer and Kilometre both equal Kilometers (0), so turning the value back into a name
		/// may give any one of them.
		/// </summary>
		Kilometer = Kilometers,
		Kilometre = Kilometers,
		KiloFeet = Kilofeet,
		Kiloft = Kilofeet,
		Meter = Meters,
		USMile = Miles
	}

	[AllMembersInEnumHaveDisplayName]
	public enum FiberType
	{
		/// <summary>
		/// Each member carries a DisplayName made of a bracketed standard reference followed by a
		/// label.
		/// </summary>
		[DisplayName("Unknown")]
		Unknown,
		[DisplayName("[G.651] Multimode F")]
		Multimode,
		[DisplayName("[G.652] Conventional SMF")]
		ConventionalSmf,
		[DisplayName("[G.653] Dispersion Shifted SMF")]
		DispersionShiftedSmf,
		[DisplayName("[G.655] Nonzero Dispersion Shifted SMF")]
		NonzeroDispersionShiftedSmf,
		[DisplayName("[G.657] Bend Bright SMF")]
		BendBrightSmf
	}

	public enum TraceType
	{
		StandardTraceSingleFiber,
		ReverseTraceMirrorImageOfTrace,
		DifferenceTraceDifferenceBetweenTwoTraces,
		ReferenceTrace
	}

	public enum Space
	{
		RawOwt,
		Owt,
		Distance,
		/// <summary>
		/// Every name after Distance is an alias for one of the three values 0, 1 or 2.
		/// </summary>
		SorData = RawOwt,
		V = Owt,
		OW = Owt,
		EV = Owt,
		Norm = Owt,
		Fiber = Owt,
		Sor = Owt,
		Otdr = Owt,
		Trace = RawOwt,
		SorPixel = RawOwt,
		Data = RawOwt,
		Laser = RawOwt,
		ML = Distance,
		Butt = Distance,
		Meter = Distance,
		Kilometer = Distance,
		Cable = Distance,
		RawOwtUnitRef = RawOwt,
		OwtUnitRef = Owt,
		EvetsUnitRef = Distance,
		DistAndDbConstAttDependent = Distance,
		PreciseOwt = RawOwt,
		Optical = Owt,
		OffsettedDistance = Distance
	}

	public enum ApproximationMode
	{
		None,
		Linear,
		Squares,
		/// <summary>
		/// StairStep and ByValue equal None, which is 0 and therefore default(ApproximationMode).
		/// </summary>
		StairStep = None,
		ByValue = None,
	}
}
