/*
 * Declares a change-notifying source of the values used to map trace positions: raw envelope,
 * refraction index and three position offsets.
 */
using System.ComponentModel;
using Brasazo.PortableGeometry;

namespace Brasazo.SorExaminer.DomainModel.Sor
{
	public interface ISpaceTrasnformationProvider : INotifyPropertyChanged
	{
		Rect RawOwtEnvelope { get; }
		double RefractionIndex { get; }
		Owt UserOffset { get; }
		Owt AcquisitionOffset { get; }
		Owt FrontPanelOffset { get; }
	}
}
