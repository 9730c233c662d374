/*
 * Converts key events between the OTDR file structures and the MyEvent domain model, and repairs
 * event data after loading. Marker positions are rounded to whole Owt values when written, and
 * they are reshuffled according to the loss-measurement technique in both directions. A shared
 * AutoMapper instance, built once in the static constructor, maps a whole KeyEvents block into an
 * EventsCollection. Two repair passes over SorData then clamp end-of-fiber markers to the trace
 * end and fill in missing lead-in attenuation from defaults chosen by wavelength.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Brasazo.PortableGeometry;
using Brasazo.SharedCommons;
using Brasazo.SorExaminer.DomainModel.Sor;
using Brasazo.SorExaminer.OtdrDataFormat;
using Brasazo.SorExaminer.OtdrDataFormat.Structures;
using Brasazo.SorExaminer.OtdrDataFormat.Support;

namespace Brasazo.SorExaminer
{
	public static class KeyEventsMappingRules
	{
		static KeyEventsMappingRules( )
		{
			_mapper = new MapperConfiguration(
				cfg =>
				{
					// Methods are not used as mapping sources, so only properties and fields feed
					// the MappingOtdrToSor profile.
					cfg.ShouldMapMethod = _ => false;
					cfg.AddProfile<MappingOtdrToSor>();
				} ).CreateMapper( );
		}

		public static List<Owt> MarkersToSorFormat( MyEvent myEvent )
		{
			Owt m1 = ( long )Math.Round( myEvent.M1.Value );
			Owt m2 = ( long )Math.Round( myEvent.M2.Value );
			Owt m3 = ( long )Math.Round( myEvent.M3.Value );
			Owt m4 = ( long )Math.Round( myEvent.M4.Value );
			Owt m5 = ( long )Math.Round( myEvent.M5.Value );

			// For the one-line technique only the third marker is written, moved into the second
			// slot, and slots three and four are sent as zero. For example, markers 10, 15, 20,
			// 25, 50 become 10, 20, 0, 0, 50.
			if( myEvent.LossMeasurementTechnique == DomainModel.Sor.LossMeasurementTechnique.OneLine )
			{
				m2 = m3;
				m3 = 0;
				m4 = 0;
			}

			return new List<Owt> { m1, m2, m3, m4, m5 };
		}

		internal static MyEvent MarkersToFiberizerModel( KeyEvent keyEvent )
		{
			MyEvent myevent = new MyEvent( keyEvent.EventPropagationTime )
			{
				M1 = keyEvent.MarkerLocations[ 0 ],
				M2 = keyEvent.MarkerLocations[ 1 ],
				M3 = keyEvent.MarkerLocations[ 2 ],
				M4 = keyEvent.MarkerLocations[ 3 ],
				M5 = keyEvent.MarkerLocations[ 4 ]
			};

			// A least-squares event with a nonzero third or fourth marker is relabelled as a
			// two-loss measurement, and this changes the input KeyEvent itself. Otherwise the
			// markers are spread back out, so 10, 20, 0, 0, 50 become 10, 10, 20, 20, 50.
			if( keyEvent.LossMeasurementTechnique == OtdrDataFormat.LossMeasurementTechnique.LeastSquaresApproximation )
			{
				if( myevent.M3 != 0 || myevent.M4 != 0 )
				{
					keyEvent.LossMeasurementTechnique = OtdrDataFormat.LossMeasurementTechnique.TwoLossMeasurements;
				}
				else
				{
					myevent.M3 = myevent.M4 = myevent.M2;
					myevent.M2 = myevent.M1;
				}
			}

			return myevent;
		}

		public static EventsCollection ToEventsCollection( this KeyEventsBlock b )
		{
			EventsCollection collection = new EventsCollection( );
			// Updates are suspended while the events are added and resume when the scope is
			// disposed.
			using( collection.SuspendUpdates( ) )
			{
				foreach( KeyEvent keyEvent in b.KeyEvents )
				{
					collection.Add( _mapper.Map<KeyEvent, MyEvent>( keyEvent ) );
				}
			}

			return collection;
		}

		internal static TwoMarkersCollection EelOrOrlToFiberizerModel( int[] twoOwtCollection )
		{
			return new TwoMarkersCollection( twoOwtCollection.Select( x => ( Owt )x ) );
		}

		internal static int[ ] EelOrOrlToSorFormat( TwoMarkersCollection collection )
		{
			// Only the first two entries are rounded and written, so the collection must hold at
			// least two.
			return new[]
				   {
					   ( int )Math.Round( collection[0].Value ),
					   ( int )Math.Round( collection[1].Value )
				   };
		}

		internal static void FixEndOfFiberRightShoulder( SorData sorData )
		{
			if( sorData?.KeyEvents == null || sorData?.DataPoints == null )
				return;

			// The trace end is taken as the maximum of its x-axis view, after transforming from
			// SorData space into V space.
			Matrix spaceTransform = SpacesExt.GetTransform( sorData, Space.SorData, Space.V );
			var xAxisView = SorView.GetView( sorData, spaceTransform );

			var max = xAxisView.Max;
			// Markers at or past the last whole unit snap to the exact end. With a maximum of
			// 1234.7, a marker at 1234.2 becomes 1234.7.
			var lastDig = Math.Floor( max );

			foreach( MyEvent myEvent in sorData.KeyEvents )
			{
				if( myEvent.M3 >= lastDig ) myEvent.M3 = max;
				if( myEvent.M4 >= lastDig ) myEvent.M4 = max;
			}
		}

		internal static void FixEventsAttenuation( SorData sorData )
		{
			if( sorData?.KeyEvents == null )
				return;

			foreach( MyEvent keyEvent in sorData.KeyEvents )
			{
				keyEvent.LeadInFiberAttenuationCoefficient.ToDbByKm( sorData.RefractionIndex );
				// A coefficient of zero or less is replaced by the trace's default, converted from
				// dB/km to dB per Owt using the refraction index.
				if( keyEvent.LeadInFiberAttenuationCoefficient <= 0 )
				{
					DbByKm defaultAttenuation = GetDefaultAttenuation( sorData );
					keyEvent.LeadInFiberAttenuationCoefficient = defaultAttenuation.ToDbByOwt( sorData.RefractionIndex );
				}
			}
		}

		private static double GetDefaultAttenuation( SorData sorData )
		{
			int nominalWavelength = sorData.NominalWavelength;

			// Any nonzero laser frequency takes precedence over the wavelength table. Wavelengths
			// missing from the table fall back to 0.2.
			if( sorData.LaserFrequency != 0 )
				return 0.2;

			if( nominalWavelength == 850 ) return 1;
			if( nominalWavelength == 1270 ) return 1;
			if( nominalWavelength == 1300 ) return 1;
			if( nominalWavelength == 1310 ) return 0.3;
			if( nominalWavelength == 1490 ) return 0.25;
			if( nominalWavelength == 1550 ) return 0.2;
			if( nominalWavelength == 1577 ) return 0.2;
			if( nominalWavelength == 1625 ) return 0.2;

			return 0.2;
		}

		private static readonly IMapper _mapper;
	}
}
