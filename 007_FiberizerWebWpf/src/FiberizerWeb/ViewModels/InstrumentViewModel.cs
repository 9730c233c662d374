/*
 * An abstract collection item whose subclasses must provide an asynchronous Edit.
 */
using System.Threading.Tasks;

namespace FiberizerWeb.ViewModels
{
    public abstract class InstrumentViewModel : CollectionViewModel
    {
        public abstract Task Edit();
    }
}
