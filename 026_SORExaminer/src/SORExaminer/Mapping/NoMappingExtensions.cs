/*
 * Converts SOR data between byte arrays, OtdrDataKnownBlocks, SorData and an XML change set
 * without going through the mapper. It also decodes the raw data-point block into trace points and
 * builds the span begin and end location records. Decoding reads pulse widths, per-pulse point
 * counts and spacings from the fixed-parameters block, and GetPoints turns the scaled integer
 * samples into x,y points held in a ChunkList. The span helpers store the end index counted back
 * from the last key event, and they mark both locations Unsuded when there are no key events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brasazo.FiberizerModel;
using Brasazo.SharedCommons;
using Brasazo.SharedCommons.XmlSerialization;
using Brasazo.SorExaminer.DomainModel.Sor;
using Brasazo.SorExaminer.OtdrDataFormat;
using Brasazo.SorExaminer.OtdrDataFormat.IO;
using Brasazo.SorExaminer.OtdrDataFormat.Structures;
using Brasazo.SorExaminer.OtdrDataFormat.Support;
using XmlSerializer = Brasazo.SharedCommons.XmlSerialization.XmlSerializer;

namespace Brasazo.SorExaminer
{
	public static class NoMappingExtensions
	{
		public static byte[] ToBytes( this OtdrDataKnownBlocks otdrBlocks )
		{
			using( var memstream = new MemoryStream( ) )
			{
				// The whole serialized form is collected in memory and then copied out as a single
				// array.
				otdrBlocks.Save( memstream );
				return memstream.ToArray( );
			}
		}

		public static byte[] ToBytes( this SorData sorData )
		{
			using( var memstream = new MemoryStream( ) )
			{
				SorPersist.Save( sorData, memstream );
				return memstream.ToArray( );
			}
		}

		public static OtdrDataKnownBlocks ToSorData( this byte[] data )
		{
			using( var memstream = new MemoryStream( data ) )
			{
				// The stream stays open until the reader's data has been wrapped in the blocks
				// object.
				OtdrReader reader = new OtdrReader( memstream );
				return new OtdrDataKnownBlocks( reader.Data );
			}
		}

		public static string ToChangeSet( this SorData sorData )
		{
			var serializer = new XmlSerializer( XmlSerializationContext.Context );
			return serializer.Serialize( sorData );
		}

		public static DataPointsCollection DeserializeDataPoints( this OtdrDataKnownBlocks b )
		{
			FixedParametersBlock fb = b.FixedParameters;

			// Returns null rather than an empty collection when either the data points block or
			// the data spacing is missing.
			if( b.DataPoints == null )
				return null;

			if( fb.DataSpacing == null )
				return null;

			return new DataPointsCollection( GetDataSpacing( b ), GetPoints( fb, b.DataPoints ) );
		}

		public static DataSpacing GetDataSpacing( this OtdrDataKnownBlocks b )
		{
			FixedParametersBlock fb = b.FixedParameters;

			return new DataSpacing( b.GetFixedPulseWidth( ), fb.NumberOfDataPointsPerPulseWidth, fb.DataSpacing );
		}

		public static double[ ] GetFixedPulseWidth( this OtdrDataKnownBlocks b )
		{
			double[] pulseWidths = b.FixedParameters.PulseWidths;

			// Fill Actual Tp0 value to prevent problem if first value is wrong
			if( b.IitParameters != null && b.IitParameters.ActualTp0 != 0 && pulseWidths[ 0 ] <= 12000 )
			{
				// The array is cloned so that the substitution leaves the pulse widths held by the
				// fixed-parameters block unchanged.
				pulseWidths = ( double[] )pulseWidths.Clone( );
				pulseWidths[ 0 ] = SorMath.OwtToNs( b.IitParameters.ActualTp0 );
			}

			return pulseWidths;

		}

		public static IList<DataPoint> GetPoints( FixedParametersBlock f, DataPointsBlock p )
		{
			// The point total is summed over all groups so the ChunkList can be allocated once at
			// full size. With no points, the empty list is returned before any per-pulse array is
			// read.
			int pointcount = p.DataPointGroups.Sum( gr => gr.Points.Length );
			ChunkList<DataPoint> points = new ChunkList<DataPoint>( pointcount );

			if( pointcount == 0 )
			{
				return points;
			}

			int p_index = 0;
			double p_width = 0;
			// Points fall into segments, where segment i has NumberOfDataPointsPerPulseWidth[i]
			// points spaced DataSpacing[i] apart and x keeps accumulating across segments. Counts
			// 3, 2 with spacings 1, 2 give x values 0, 1, 2, 3, 5.
			int pcounter = f.NumberOfDataPointsPerPulseWidth[ 0 ];
			double dist = f.DataSpacing[ 0 ];
			int global_cnt = 0;

			foreach( DataPointsGroup group in p.DataPointGroups )
			{
				ushort[] pts = group.Points;
				int s_factor = group.ScaleFactor;

				for( int j = 0; j < pts.Length; ++j )
				{
					// Each raw sample is multiplied by its group's scale factor, read in
					// millionths and negated, so raw 1000 with scale 1000 gives y = -1.
					points[ global_cnt++ ] = new DataPoint( p_width, -1e-6 * pts[ j ] * s_factor );

					p_width += dist;
					if( --pcounter == 0 )
					{
						// This break fires only at the final point, so it ends decoding without
						// skipping any samples.
						if( global_cnt == pointcount )
							break;

						// If the samples outlast the listed segments, all remaining points keep
						// the last spacing until the end.
						if( f.NumberOfDataPointsPerPulseWidth.Length <= p_index + 1 )
						{
							pcounter = pointcount - global_cnt;
						}
						else
						{
							p_index++;
							pcounter = f.NumberOfDataPointsPerPulseWidth[ p_index ];
							dist = f.DataSpacing[ p_index ];
						}
					}
				}
			}

			return points;
		}

		public static IitSpanLocationInfo GetSpanBeginLocationInfo( int beginIndex, int? keyEventsCount )
		{
			IitSpanDefinitionMethod spanDefinitionMethod = IitSpanDefinitionMethod.FiberLength;
			int value = beginIndex;
			// Without key events the begin location is written as Unsuded with value 0. Otherwise
			// it holds beginIndex under the FiberLength method.
			if( keyEventsCount == null || keyEventsCount == 0 )
			{
				spanDefinitionMethod = IitSpanDefinitionMethod.Unsuded;
				value = 0;
			}

			return new IitSpanLocationInfo
				   {
					   SpanDefinitionMethod = spanDefinitionMethod,
					   Value = value,
					   Length = 12
				   };
		}

		public static IitSpanLocationInfo GetSpanBeginLocationInfo( this SorData sorData )
		{
			return GetSpanBeginLocationInfo( sorData.Span.BeginIndex, sorData.KeyEvents?.Count );
		}

		public static IitSpanLocationInfo GetSpanEndLocationInfo( int spanEndIndex, int? keyEventsCount )
		{
			IitSpanDefinitionMethod spanDefinitionMethod = IitSpanDefinitionMethod.EndFiber;
			int value = ReverseEventIndex( spanEndIndex, keyEventsCount );
			if( keyEventsCount == null || keyEventsCount == 0 )
			{
				spanDefinitionMethod = IitSpanDefinitionMethod.Unsuded;
				value = 0;
			}

			return new IitSpanLocationInfo
				   {
					   SpanDefinitionMethod = spanDefinitionMethod,
					   Value = value,
					   Length = 12
				   };
		}

		/// <summary>
		/// Counts indices from the end: with 5 events, index 3 becomes 1 and index 4 becomes 0. No
		/// events, or a null count, gives 0.
		/// </summary>
		public static int ReverseEventIndex( int index, int? count )
		{
			if( count == null || count == 0 )
			{
				return 0;
			}

			return count.Value - index - 1;
		}

		public static IitSpanLocationInfo GetSpanEndLocationInfo( this SorData sorData )
		{
			IitSpanDefinitionMethod spanDefinitionMethod = IitSpanDefinitionMethod.EndFiber;
			// This overload reverses the index through the span's own ReverseEvent rather than
			// through ReverseEventIndex.
			int value = sorData.Span.ReverseEvent( sorData.Span.EndIndex );

			if( sorData.KeyEvents == null || sorData.KeyEvents.Count == 0 )
			{
				spanDefinitionMethod = IitSpanDefinitionMethod.Unsuded;
				value = 0;
			}

			return new IitSpanLocationInfo
				   {
					   SpanDefinitionMethod = spanDefinitionMethod,
					   Value = value,
					   Length = 12
				   };
		}
	}
}
