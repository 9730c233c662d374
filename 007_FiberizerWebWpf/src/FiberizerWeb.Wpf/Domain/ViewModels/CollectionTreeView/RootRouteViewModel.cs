/*
 * Root node of the route tree: it lists route files, finds file positions, and starts adding
 * top-level routes or route collections through RouteOperations. UpdateRoutes flattens the nested
 * tree into AllRoutes using FillRoutes, which RouteCollectionViewModel also reuses for its own
 * subtree.
 */
namespace FiberizerWeb.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Caliburn.Micro;

    using FiberizerApi.Shared;

    using FiberizerShared;

    using FiberizerWeb.ViewModels.UIOps;

    using Fiberizer.Dal.Models;

    public class RootRouteViewModel : StrongCollectionViewModel<RouteOrCollectionViewModel>
    {
        private readonly RouteOperations _routeOps = IoC.Get<RouteOperations>();

        private readonly FilesPanelViewModel _filesPanel = IoC.Get<FilesPanelViewModel>();

        public override bool CanShowFiles => true;
        public override bool CanGetFilePosition => true;

        public override async Task<PagingFilesResult> GetFiles(GetFilesInfo info, FileQuerySettings querySettings)
        {
            return FromApiResult(await DataStore.Current.GetRouteFiles(info, querySettings));
        }

        public override async Task<int> GetFilePosition(Guid fileId)
        {
            return await DataStore.Current.GetFilePositionInRootRoute(fileId, _filesPanel.CreateFileQuerySettings());
        }

        public async Task AddCollection()
        {
            // Passes null as the parent id, whereas RouteCollectionViewModel passes its own Id.
            await _routeOps.AddCollection(null);
        }

        public async Task AddRoute()
        {
            await _routeOps.AddRoute(null);
        }


        /// <summary>
        /// Stays null until it is assigned, for example by UpdateRoutes.
        /// </summary>
        public List<RouteViewModel> AllRoutes { get; set; }

        public string Header => Languages.Strings.IDS_All_routes;

        public void UpdateRoutes()
        {
            var allRoutes = new List<RouteViewModel>();
            FillRoutes(Childs, allRoutes);
            // A fresh list is assigned instead of changing the old one, so anyone holding the
            // previous list keeps an unchanged snapshot.
            AllRoutes = allRoutes;
        }

        /// <summary>
        /// Depth-first flattening in child order: routes are appended, collections are descended
        /// into, and any other child type is skipped. Example: [Route A, Collection X{Route B,
        /// Collection Y{Route C}}, Route D] yields A, B, C, D.
        /// </summary>
        public static void FillRoutes(IEnumerable<RouteOrCollectionViewModel> childCollections, List<RouteViewModel> allRoutes)
        {
            foreach (RouteOrCollectionViewModel childCollection in childCollections)
            {
                if (childCollection is RouteViewModel)
                {
                    allRoutes.Add((RouteViewModel)childCollection);
                }
                else if (childCollection is RouteCollectionViewModel)
                {
                    FillRoutes(((RouteCollectionViewModel)childCollection).Childs, allRoutes);
                }
            }
        }
    }
}
