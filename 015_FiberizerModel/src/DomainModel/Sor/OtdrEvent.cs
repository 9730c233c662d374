/*
 * Declares a provider of key events for one trace, which adds wavelength, data points, span,
 * backscatter coefficient and marker-based event creation to the position-mapping source.
 */
using System.ComponentModel.DataAnnotations;
using Brasazo.PortableGeometry;

namespace Brasazo.SorExaminer.DomainModel.Sor
{
	public interface IKeyEventsProvider : ISpaceTrasnformationProvider
	{
		int NominalWavelength { get; }
		bool SupportDataPoints { get; }
		DataPointsCollection DataPoints { get; }
		EventsCollection KeyEvents { get; }
		MyEvent TryCreateEventFromMarkers(Owt[] markers);
		Span Span { get; }
		Db BackscatterCoefficient { get; }	
	}	
}
