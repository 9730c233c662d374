using System.ComponentModel;
using SharpDX;

namespace FiberizerWeb.AbstractUi.Markers
{
    public interface ITrace : INotifyPropertyChanged
    {
        /// <summary>
        /// Draw area is presented in marker coordinates
        /// </summary>
        Matrix PointsToNorm { get; }
    }
}
