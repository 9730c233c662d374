/*
 * A tag view model that adds nothing to TagViewModel: its constructor just passes the
 * ApiCollection to the base, which copies its Id and Name.
 */
using System.Diagnostics;
using System.Net.Http;
using Caliburn.Micro;
using FiberizerApi.Shared.Models;
using FiberizerShared;
using FiberizerWeb.ViewModels.Files;
using FiberizerWeb.ViewModels.UIOps;

namespace FiberizerWeb.ViewModels
{
    [DebuggerDisplay("Name = {Name}, Id = {Id}")]
    public class JobsTagViewModel : TagViewModel
    {
        public JobsTagViewModel(ApiCollection apiCollection)
            :base(apiCollection)
        {
        }        
    }
}
