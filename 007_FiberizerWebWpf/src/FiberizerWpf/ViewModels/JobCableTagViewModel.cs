using System.Diagnostics;
using FiberizerApi.Shared.Models;

namespace FiberizerWeb.ViewModels
{
    // A cable's collection in a job (a collection of the root "Jobs" collection).
    [DebuggerDisplay("Name = {Name}, Id = {Id}")]
    public class JobCableTagViewModel : TagViewModel
    {
        public JobCableTagViewModel(TagViewModel parent, ApiCollection apiCollection)
            : base(parent, apiCollection)
        {
        }
    }
}
