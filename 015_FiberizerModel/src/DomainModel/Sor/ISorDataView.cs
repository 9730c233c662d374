/*
 * Declares a read-only view over SOR trace data: its value range, point lookup by position, pulse
 * length, noise floor, linear coefficients between two positions and output transform.
 */
using Brasazo.PortableGeometry;

namespace Brasazo.SorExaminer.DomainModel.Sor
{
	public interface ISorDataView
	{
		SorData Target { get; }
		double Max { get; }
		double Min { get; }
		DataPoint GetPoint(Owt owt, ApproximationMode approximationMode);
		Ns GetPulseLenght(Owt owt);
		Db GetNoiseFloorLevel();
		LsaCoeffsByOwt Lsa(Owt begin, Owt end);
		int IndexOf(Owt owt);
		Matrix GetOutputTransform();
	}
}
