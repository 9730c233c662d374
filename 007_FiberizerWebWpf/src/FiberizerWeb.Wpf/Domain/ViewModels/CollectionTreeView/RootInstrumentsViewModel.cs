/*
 * Root tree node for instruments: it lists OTDR files across all instruments through the data
 * store and hands the commands for adding OTDR and RTU devices to a shared operations service.
 */
namespace FiberizerWeb.ViewModels
{
    using System.Threading.Tasks;

    using Caliburn.Micro;

    using FiberizerApi.Shared;
    using FiberizerApi.Shared.Models;

    using FiberizerShared;


    using Fiberizer.Dal.Models;

    public class RootInstrumentsViewModel : StrongCollectionViewModel<InstrumentViewModel>
    {
        public override bool CanShowFiles => true;

        /// <summary>
        /// Resolved from the container once, when the node is created.
        /// </summary>
        private readonly UIOps.OtdrRtuOperations _otdrRtuOps = IoC.Get<UIOps.OtdrRtuOperations>();

        public override async Task<PagingFilesResult> GetFiles(GetFilesInfo info, FileQuerySettings querySettings)
        {
            return FromApiResult(await DataStore.Current.GetOtdrFiles(info, querySettings));
        }

        public async Task AddOtdr()
        {
            await _otdrRtuOps.AddOtdr();
        }

        public async Task AddRtu()
        {
            await _otdrRtuOps.AddRtu();
        }
    }
}
