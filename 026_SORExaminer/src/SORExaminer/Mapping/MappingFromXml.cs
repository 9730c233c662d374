/*
 * Applies an XML change set to either OTDR block data or a SOR domain object. Both overloads
 * deserialize the XML into a fresh SorData and copy the same group of fields onto the target:
 * general, fixed, key-event and span values. The block overload converts the event collection and
 * the enums through an AutoMapper mapper built once in the static constructor. The SorData
 * overload copies the values directly inside a DelayUpdates scope.
 */
using System.IO;
using AutoMapper;
using Brasazo.FiberizerModel;
using Brasazo.SharedCommons.XmlSerialization;
using Brasazo.SorExaminer.DomainModel.Sor;
using Brasazo.SorExaminer.OtdrDataFormat;
using Brasazo.SorExaminer.OtdrDataFormat.Structures;
using Brasazo.SorExaminer.OtdrDataFormat.Support;
using XmlSerializer = Brasazo.SharedCommons.XmlSerialization.XmlSerializer;

namespace Brasazo.SorExaminer
{
	public static class MappingFromXml
	{
		/// <summary>
		/// Overwrites only the listed fields of the blocks; any other block fields keep their
		/// current values.
		/// </summary>
		public static void UpdateWithChangeSet( this OtdrDataKnownBlocks blocks, string xml )
		{
			var serializer = new XmlSerializer( XmlSerializationContext.Context );
			SorData sorData = serializer.Deserialize<SorData>( System.Xml.XmlReader.Create( new StringReader( xml ) ) );
			// This runs before the defaults below, so the KeyEvents default only takes effect when
			// this mapping yields null; the loss values and marker positions assigned later land
			// on whichever block ends up here.
			blocks.KeyEvents = _mapperSorToOdr.Map<EventsCollection, KeyEventsBlock>( sorData.KeyEvents );

			// Missing blocks are created so the assignments below never dereference null, while
			// existing blocks are reused rather than replaced.
			blocks.FixedParameters ??= new FixedParametersBlock( );
			blocks.GeneralParameters ??= new GeneralParametersBlock( );
			blocks.KeyEvents ??= new KeyEventsBlock( );
			blocks.IitParameters ??= new IitParametersBlock( );

			blocks.GeneralParameters.CableId = sorData.CableId;
			blocks.GeneralParameters.FiberId = sorData.FiberId;
			// Domain and OTDR enums are separate types, so they are converted through the mapper
			// instead of being assigned directly.
			blocks.GeneralParameters.FiberType = _mapperSorToOdr.Map<DomainModel.Sor.FiberType, OtdrDataFormat.FiberType>( sorData.FiberType );
			blocks.GeneralParameters.OriginatingLocation = sorData.OriginatingLocation;
			blocks.GeneralParameters.TerminatingLocation = sorData.TerminatingLocation;
			blocks.GeneralParameters.CableCode = sorData.CableCode;
			blocks.GeneralParameters.LineStatus = _mapperSorToOdr.Map<DomainModel.Sor.LineStatus, OtdrDataFormat.LineStatus>( sorData.LineStatus );
			blocks.GeneralParameters.UserOffset = sorData.UserOffset;
			blocks.GeneralParameters.UserOffsetDistance = sorData.UserOffsetDistance;
			blocks.GeneralParameters.Operator = sorData.Operator;
			blocks.GeneralParameters.Comment = sorData.Comment;

			blocks.FixedParameters.TraceType = _mapperSorToOdr.Map<DomainModel.Sor.TraceType, OtdrDataFormat.TraceType>( sorData.TraceType );
			blocks.FixedParameters.BackscatterCoefficient = sorData.BackscatterCoefficient;
			blocks.FixedParameters.RefractionIndex = sorData.RefractionIndex;
			blocks.FixedParameters.ReflectanceThreshold = sorData.ReflectanceThreshold;
			blocks.FixedParameters.EndOfFiberThreshold = sorData.EndOfFiberThreshold;
			blocks.FixedParameters.EventLossThreshold = sorData.EventLossThreshold;

			blocks.KeyEvents.EndToEndLoss = sorData.EndToEndLoss;
			blocks.KeyEvents.OpticalReturnLoss = sorData.OpticalReturnLoss;
			// Both marker position sets go through the same conversion rule, once for end-to-end
			// loss and once for optical return loss.
			blocks.KeyEvents.EndToEndMarkerPositions = KeyEventsMappingRules.EelOrOrlToSorFormat( sorData.EndToEndMarkerPositions );
			blocks.KeyEvents.OpticalReturnLossMarkerPositions = KeyEventsMappingRules.EelOrOrlToSorFormat( sorData.OpticalReturnLossMarkerPositions );

			// Span locations are computed from the whole SorData, but the include-event-loss flags
			// are read straight from sorData.Span, so Span must be non-null.
			blocks.IitParameters.SpanBegin = NoMappingExtensions.GetSpanBeginLocationInfo( sorData );
			blocks.IitParameters.SpanEnd = NoMappingExtensions.GetSpanEndLocationInfo( sorData );
			blocks.IitParameters.SpanBeginIncludesEventLoss = sorData.Span.BeginIncludesEventLoss;
			blocks.IitParameters.SpanEndIncludesEventLoss = sorData.Span.EndIncludesEventLoss;

			blocks.IitParameters.Job = sorData.Job;
			blocks.IitParameters.Group = sorData.Group;
			blocks.IitParameters.MeasurementDirection = sorData.MeasurementDirection;
		}

		public static void UpdateWithChangeSet( this SorData sorData, string xml )
		{
			var serializer = new XmlSerializer( XmlSerializationContext.Context );
			SorData newSorData = serializer.Deserialize<SorData>( System.Xml.XmlReader.Create( new StringReader( xml ) ) );

			// The assignments run inside the disposable scope returned by DelayUpdates, and the
			// using block disposes it even if an assignment throws.
			using( sorData.DelayUpdates( ) )
			{
				sorData.KeyEvents = newSorData.KeyEvents;

				sorData.CableId = newSorData.CableId;
				sorData.FiberId = newSorData.FiberId;
				sorData.FiberType = newSorData.FiberType;
				sorData.OriginatingLocation = newSorData.OriginatingLocation;
				sorData.TerminatingLocation = newSorData.TerminatingLocation;
				sorData.CableCode = newSorData.CableCode;
				sorData.LineStatus = newSorData.LineStatus;
				sorData.UserOffset = newSorData.UserOffset;
				sorData.UserOffsetDistance = newSorData.UserOffsetDistance;
				sorData.Operator = newSorData.Operator;
				sorData.Comment = newSorData.Comment;

				sorData.TraceType = newSorData.TraceType;
				sorData.BackscatterCoefficient = newSorData.BackscatterCoefficient;
				sorData.RefractionIndex = newSorData.RefractionIndex;
				sorData.ReflectanceThreshold = newSorData.ReflectanceThreshold;
				sorData.EndOfFiberThreshold = newSorData.EndOfFiberThreshold;
				sorData.EventLossThreshold = newSorData.EventLossThreshold;

				sorData.EndToEndLoss = newSorData.EndToEndLoss;
				sorData.OpticalReturnLoss = newSorData.OpticalReturnLoss;
				sorData.EndToEndMarkerPositions = newSorData.EndToEndMarkerPositions;
				sorData.OpticalReturnLossMarkerPositions = newSorData.OpticalReturnLossMarkerPositions;

				// The existing Span object is updated field by field rather than replaced, so both
				// Span instances must be non-null.
				sorData.Span.BeginIndex = newSorData.Span.BeginIndex;
				sorData.Span.EndIndex = newSorData.Span.EndIndex;
				sorData.Span.BeginIncludesEventLoss = newSorData.Span.BeginIncludesEventLoss;
				sorData.Span.EndIncludesEventLoss = newSorData.Span.EndIncludesEventLoss;
				sorData.Job = newSorData.Job;
				sorData.Group = newSorData.Group;
				sorData.MeasurementDirection = newSorData.MeasurementDirection;
			}
		}

		/// <summary>
		/// Built once during type initialization and shared by every call to the block overload.
		/// </summary>
		private static readonly IMapper _mapperSorToOdr;

		static MappingFromXml( )
		{
			// The two profiles together must define every map used above, covering
			// EventsCollection to KeyEventsBlock and the FiberType, LineStatus and TraceType
			// enums, or Map fails at run time.
			_mapperSorToOdr = new MapperConfiguration(
				cfg =>
				{
					cfg.AddProfile<PartialSorToOtdrMappingProfile>( );
					cfg.AddProfile<MappingSorToOtdr>( );
				} ).CreateMapper( );
		}
	}
}
