/*
 * Lets an object hand out the IFullSizeManager that holds its full-size state.
 */
using System.Reactive;

namespace FiberizerWeb.AbstractUi.Document
{
    public interface ISupportFullSize
    {
        IFullSizeManager FullSizeManager { get; }
    }
}
