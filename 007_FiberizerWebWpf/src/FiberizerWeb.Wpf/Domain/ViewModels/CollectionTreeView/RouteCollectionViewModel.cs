/*
 * Route collection node inside the route tree. It holds child routes and sub-collections in
 * Childs, knows its Parent collection, and forwards add, rename and delete commands to
 * RouteOperations using its own Id or itself. It lists no files of its own, and UpdateRoutes
 * gathers every route beneath it into AllRoutes.
 */
namespace FiberizerWeb.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;

    using Caliburn.Micro;

    using FiberizerApi.Shared;
    using FiberizerApi.Shared.Models;

    using FiberizerShared;

    using FiberizerWeb.ViewModels.UIOps;

    using Fiberizer.Common;
    using Fiberizer.Dal.Models;

    public class RouteCollectionViewModel : RouteOrCollectionViewModel
    {
        private readonly RouteOperations _routeOps = IoC.Get<RouteOperations>();

        public List<RouteViewModel> AllRoutes { get; set; }

        /// <summary>
        /// Chains to the API constructor first, so Id, Name and an empty Childs are set before
        /// Parent.
        /// </summary>
        public RouteCollectionViewModel(RouteCollectionViewModel parent, ApiRouteCollection apiCollection) : this(apiCollection)
        {
            Parent = parent;
        }
        
        public RouteCollectionViewModel(ApiRouteCollection apiCollection)
        {
            Id = apiCollection.Id;
            Name = apiCollection.Name;
            Childs = new ObservableCollection<RouteOrCollectionViewModel>();
        }

        public override bool CanShowFiles => true;

        public override Task<PagingFilesResult> GetFiles(GetFilesInfo info, FileQuerySettings querySettings)
        {
            // Returns an already completed task holding an empty page with a total of 0, so no
            // data store request is made for a collection.
            TaskCompletionSource<PagingFilesResult> tcs = new TaskCompletionSource<PagingFilesResult>();

            var apiResult = new Tuple<int, List<ApiFile>>(0, new List<ApiFile>());

            tcs.SetResult(FromApiResult(apiResult));

            return tcs.Task;
        }

        public async Task AddCollection()
        {
            await _routeOps.AddCollection(Id);
        }

        public async Task AddRoute()
        {
            await _routeOps.AddRoute(Id);
        }

        public async Task Rename()
        {
            await _routeOps.Rename(this);
        }

        public async Task Delete()
        {
            await _routeOps.DeleteRouteCollection(this);
        }

        public string Header => Name;

        public void UpdateRoutes()
        {
            var allRoutes = new List<RouteViewModel>();
            // Reuses the root's static flattening, so only routes under this collection are
            // listed.
            RootRouteViewModel.FillRoutes(Childs, allRoutes);
            AllRoutes = allRoutes;
        }
    }
}
