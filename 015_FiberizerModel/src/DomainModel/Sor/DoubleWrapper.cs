/*
 * Declares a read-only contract for any object that exposes a single double value.
 */
using Brasazo.PortableGeometry;

namespace Brasazo.SorExaminer.DomainModel.Sor
{
	public interface IDoubleWrapper
	{
		double Value { get; }
	}
}
