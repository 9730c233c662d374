/*
 * Opens context menus for left-panel tree nodes and for file list items, picking a menu resource
 * key by the runtime type of the item's view model. Both Show methods read the item's DataContext
 * and look up a ContextMenu by key with FindResource on the given container. They then set the
 * view model as the menu's DataContext, attach the menu to the item and open it. The item is
 * selected whether or not a menu was found. HasContextMenu runs the same lookup, so callers can
 * ask in advance whether a tree node has a menu.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FiberizerWeb.ViewModels;
using FiberizerWeb.ViewModels.Files;
using FiberizerWeb.ViewModels.Filter;

namespace FiberizerWeb.Shared
{
    public static class ShareContextMenuHelper
    {
        public static void ShowCollectionContextMenu(TreeViewItem treeViewItem, FrameworkElement menuContainer)
        {
            // No tree item under the click: nothing is opened or selected.
            if (treeViewItem == null)
                return;

            // A DataContext that is not a CollectionViewModel becomes null.
            // GetContextMenuIfSupport returns null for it, so the item is only selected.
            var viewModel = treeViewItem.DataContext as CollectionViewModel;
            var contextMenu = GetContextMenuIfSupport(menuContainer, viewModel);
            if (contextMenu != null)
            {
                contextMenu.DataContext = viewModel;
                treeViewItem.ContextMenu = contextMenu;
                contextMenu.IsOpen = true;
            }

            // Selection moves to the item even when no menu matched its view model.
            treeViewItem.IsSelected = true;
        }

        /// <summary>
        /// Calls FindResource just as opening does, so a missing resource key throws here as well.
        /// </summary>
        public static bool HasContextMenu(FrameworkElement menuContainer, CollectionViewModel collectionVm)
        {
            return GetContextMenuIfSupport(menuContainer, collectionVm) != null;
        }

        /// <summary>
        /// The first matching test wins, and `is` also matches subclasses. A more derived view
        /// model type must therefore be tested before its base type, or it gets the base type's
        /// menu. A null or unmatched view model returns null.
        /// </summary>
        private static ContextMenu GetContextMenuIfSupport(FrameworkElement menuContainer, CollectionViewModel collectionVm)
        {
            if (collectionVm is JobsTagViewModel)
                return GetSharedMenu(menuContainer, "leftPanelJobsTagViewContextMenu");
            if (collectionVm is JobCableTagViewModel)
                return GetSharedMenu(menuContainer, "leftPanelJobCableTagViewContextMenu");
            if (collectionVm is TagViewModel)
                return GetSharedMenu(menuContainer, "leftPanelTagViewContextMenu");
            if (collectionVm is CableViewModel)
                return GetSharedMenu(menuContainer, "leftPanelCableViewContextMenu");
            if (collectionVm is ClosureViewModel)
                return GetSharedMenu(menuContainer, "leftPanelClosureViewContextMenu");
            if (collectionVm is FilterViewModel)
                return GetSharedMenu(menuContainer, "leftPanelFilterViewContextMenu");
            if (collectionVm is LocationViewModel)
                return GetSharedMenu(menuContainer, "leftPanelLocationViewContextMenu");
            if (collectionVm is NetRouteViewModel)
                return GetSharedMenu(menuContainer, "leftPanelNetRouteViewContextMenu");
            if (collectionVm is OdfViewModel)
                return GetSharedMenu(menuContainer, "leftPanelOdfViewContextMenu");
            if (collectionVm is OtdrViewModel)
                return GetSharedMenu(menuContainer, "leftPanelOtdrViewContextMenu");
            if (collectionVm is ProtoCableViewModel)
                return GetSharedMenu(menuContainer, "leftPanelProtoCableViewContextMenu");
            if (collectionVm is ProtoFiberViewModel)
                return GetSharedMenu(menuContainer, "leftPanelProtoFiberViewContextMenu");
            if (collectionVm is ReportTagViewModel)
                return GetSharedMenu(menuContainer, "leftPanelReportViewContextMenu");
            if (collectionVm is RouteCollectionViewModel)
                return GetSharedMenu(menuContainer, "leftPanelRouteCollectionViewContextMenu");
            if (collectionVm is RouteViewModel)
                return GetSharedMenu(menuContainer, "leftPanelRouteViewContextMenu");
            if (collectionVm is RtuViewModel)
                return GetSharedMenu(menuContainer, "leftPanelRtuViewContextMenu");
            if (collectionVm is RootInstrumentsViewModel)
                return GetSharedMenu(menuContainer, "rootInstrumentsViewContextMenu");
            if (collectionVm is RootRouteViewModel)
                return GetSharedMenu(menuContainer, "rootRouteViewContextMenu");
            if (collectionVm is RootTagViewModel)
                return GetSharedMenu(menuContainer, "rootTagViewContextMenu");

            return null;
        }

        public static void ShowFilesContextMenu(ListBoxItem listBoxItem, FrameworkElement menuContainer, MouseEventArgs e)
        {
            if (listBoxItem == null)
                return;

            // A DataContext that is not a FileViewModel becomes null and matches no branch, so
            // contextMenu stays null.
            var viewModel = listBoxItem.DataContext as FileViewModel;
            ContextMenu contextMenu = null;
            // The first match wins here too, so a derived file view model type must come before
            // its base.
            if (viewModel is SorFileViewModel)
                contextMenu = GetSharedMenu(menuContainer, "sorFileContextMenu");
            else if (viewModel is PdfFileViewModel)
                contextMenu = GetSharedMenu(menuContainer, "pdfFileContextMenu");
            else if (viewModel is OxSchemeFileViewModel)
                contextMenu = GetSharedMenu(menuContainer, "oxSchemeFileContextMenu");
            else if (viewModel is OpticalTesterFileViewModel)
                contextMenu = GetSharedMenu(menuContainer, "opticalTesterFileContextMenu");
            else if (viewModel is FiberscopeFileViewModel)
                contextMenu = GetSharedMenu(menuContainer, "fiberscopeFileContextMenu");
            else if (viewModel is ExcelFileViewModel)
                contextMenu = GetSharedMenu(menuContainer, "excelFileContextMenu");
            else if (viewModel is CompareManyFileViewModel)
                contextMenu = GetSharedMenu(menuContainer, "compareManyFileContextMenu");
            else if (viewModel is BidirFileViewModel)
                contextMenu = GetSharedMenu(menuContainer, "bidirFileContextMenu");
            else if (viewModel is CableInstanceFileViewModel)
                contextMenu = GetSharedMenu(menuContainer, "cableInstaceFileContextMenu");
            else if (viewModel is LinkMapFileViewModel)
                contextMenu = GetSharedMenu(menuContainer, "linkMapFileContextMenu");

            if (contextMenu != null)
            {
                // The DataContext is set before opening, so the menu's bindings resolve against
                // the clicked item.
                contextMenu.DataContext = viewModel;
                listBoxItem.ContextMenu = contextMenu;
                contextMenu.IsOpen = true;
            }

            listBoxItem.IsSelected = true;
        }

        /// <summary>
        /// FindResource searches the container's resources, then its ancestors, then the
        /// application, and throws when the key is absent. The cast throws if the resource is not a
        /// ContextMenu.
        /// </summary>
        private static ContextMenu GetSharedMenu(FrameworkElement container, string contextMenuName)
        {
            return (ContextMenu)container.FindResource(contextMenuName);
        }
    }
}
