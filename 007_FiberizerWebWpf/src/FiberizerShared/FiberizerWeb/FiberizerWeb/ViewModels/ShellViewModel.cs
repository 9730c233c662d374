/*
 * Part of the shell view model that drives file moves, navigation and several dialogs. It builds
 * the tag tree shown when moving files, opening the branches that lead to the files' current
 * collections. It selects a file within a collection, lets the user pick a cable or module
 * prototype and runs a cable-creation task with it, and fetches a share link to show for copying.
 * Dialogs are awaited through WindowManager, and follow-up work runs only when the dialog reports
 * OK.
 */
using AutoMapper;
using Caliburn.Micro;
using Fiberizer.Common;
using Fiberizer.Common.Fiberscope;
using FiberizerShared;
using FiberizerWeb.Abstract;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.Models;
using FiberizerWeb.Tasks;
using FiberizerWeb.Utils;
using FiberizerWeb.ViewModels.Api;
using FiberizerWeb.ViewModels.Dialogs;
using FiberizerWeb.ViewModels.Files;
using FiberizerWeb.ViewModels.MoveDialog;
using InventoryProj.Common.PCL.Models.Portable;
using Brasazo.SharedCommons.Mvvm;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using FiberizerApi.Shared.Models;
using FiberizerReport;
using System;
using Serilog;

namespace FiberizerWeb.ViewModels
{

    public partial class ShellViewModel : Screen, IShell
    {
        /// <summary>
        /// Built once from FiberizerWebMappingProfile and shared by every instance, because the
        /// field is static.
        /// </summary>
        private static readonly IMapper FiberizerWebMapper = new MapperConfiguration(cfg => { cfg.AddProfile<FiberizerWebMappingProfile>(); }).CreateMapper();

        /// <summary>
        /// Loads the given files (passing true), gathers the distinct ids of their collections, and
        /// skips files with no collection. It converts MyTags into a single-root tree and expands
        /// the root plus every ancestor of a matching node, but not the node itself. For example,
        /// with a file in tag C under B under root A, A and B end up expanded and C stays
        /// collapsed.
        /// </summary>
        private async Task<CheckableTagViewModel[]> GetMoveFileDataContext(List<Guid>
            fileIds)
        {
            var files = await DataStore.Current.GetSelectedFiles(fileIds, true);
            var filesParents = new HashSet<Guid>(files.Where(file => file.Collection != null)
                .Select(file => file.Collection.Id).Distinct());

            var treeView = new[] { CheckableTagViewModelConverter.ConvertRecursively(CollectionsPanel.MyTags) };

            treeView[0].IsExpanded = true;
            CallRecursively(treeView, tagViewModel =>
            {
                if (filesParents.Contains(tagViewModel.Id))
                {
                    var parent = tagViewModel.Parent;
                    while (parent != null)
                    {
                        parent.IsExpanded = true;
                        parent = parent.Parent;
                    }
                }
            });
            return treeView;
        }

        /// <summary>
        /// Walks the tree post-order, so each child's action runs before its parent's. Null or
        /// empty child lists end the descent.
        /// </summary>
        private static void CallRecursively(IEnumerable<CheckableTagViewModel> collection, Action<CheckableTagViewModel> action)
        {
            foreach (var item in collection)
            {
                var children = item.Children;
                if (children != null && children.Count != 0)
                {
                    CallRecursively(children, action);
                }
                action(item);
            }
        }

        private async Task SelectFile(CollectionViewModel collection, Guid file)
        {
            // Setting the flag only when it is false avoids an extra change notification on a
            // collection that is already selected.
            if (!collection.IsSelected)
            {
                collection.IsSelected = true;
            }

            await FilesPanel.SelectFileAsync(collection, file);
        }

        public async Task SelectFileInTag(TagViewModel tag, Guid file)
        {
            // A null tag falls back to the MyTags root, treated as a CollectionViewModel.
            await SelectFile(tag ?? (CollectionViewModel)CollectionsPanel.MyTags, file);

        }

        /// <summary>
        /// This is false when Infrastructure is null, because the null-conditional result is not
        /// equal to true, and also false when there are no cable types. Caliburn.Micro uses it to
        /// enable the matching action.
        /// </summary>
        public bool CanGenerateCableInstanceFromProtoCableAsync => _infrastructureProvider.Infrastructure?.Prototypes.CableTypes.Any() == true;
        public async Task GenerateCableInstanceFromProtoCableAsync()
        {
            // Infrastructure is dereferenced without a null check; the Can guard is relied on to
            // keep it non-null.
            var values = _infrastructureProvider.Infrastructure.Prototypes.CableTypes.Values;
            var openForm = IoC.Get<SelectProtoCableDialogViewModel>().Initialize(values.ToList());
            await WindowManager.ShowDialogAsync(openForm);
            if (openForm.IsOkPressed)
            {
                await new CreateCableFromProtoCableTask().ProtoCable(openForm.SelectedCableType.ProtoCable).RunAsync(false);
            }
        }

        public bool CanGenerateCableInstanceFromProtoModuleAsync => _infrastructureProvider.Infrastructure?.Prototypes.ModuleTypes.Any() == true;
        public async Task GenerateCableInstanceFromProtoModuleAsync()
        {
            var values = _infrastructureProvider.Infrastructure.Prototypes.ModuleTypes.Values;
            var openForm = IoC.Get<SelectProtoModuleDialogViewModel>().Initialize(values.ToList());
            await WindowManager.ShowDialogAsync(openForm);
            if (openForm.IsOkPressed)
            {
                // Same flow as the cable action, except that the selected module's ProtoModule is
                // passed to the task.
                await new CreateCableFromProtoCableTask().ProtoCable(openForm.SelectedModuleType.ProtoModule).RunAsync(false);
            }
        }
        public Version Version => AssemblyHelper.GetCurrentVersion();
        public Visibility VersionVisibility => Visibility.Visible;
        public string Logo => "../Images/logo.png";
        public string BrasatorLogo => "../Images/brasator_logo.png";

        /// <summary>
        /// A resource with this key that is not a GradientBrush makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public Brush ToolbarBrush => (GradientBrush)App.Current.Resources["_toolbarBrush"];        

        public bool IsPinnedPropertiesByToggle { get; internal set; }

        public bool IsVisibleInternalProperties
        {
            get => _isVisibleInternalProperties;
            set
            {
                // Notifies only on a real change.
                if (value != _isVisibleInternalProperties)
                {
                    _isVisibleInternalProperties = value;
                    NotifyOfPropertyChange(() => IsVisibleInternalProperties);
                }
            }
        }

        public async Task GetShareAndShowDialog(Guid id, bool isCollection = false)
        {
            ApiShareLink shareLink = null;
            // If the call fails inside RunSafely, or returns null, shareLink stays null and the
            // method returns without showing a dialog.
            await ExceptionHandler.RunSafely(BusyIndicatorState.Loading, async () =>
            {
                shareLink = await DataStore.Cloud.GetShare(id, isCollection);
            }, false);

            if (shareLink == null)
            {
                return;
            }

            // The link is the active connection's server URL, then "/s/", then the share id.
            var shareLinkDialog = new CopyLinkDialogViewModel($"{IoC.Get<FiberizerCloudServerProvider>().ActiveConnection.ServerUrl}/s/{shareLink.Id}");
            await WindowManager.ShowDialogAsync(shareLinkDialog);
        }

        /// <summary>
        /// Pairs a tag id with a function that converts an UploadBidirFileModel into an
        /// UploadFileModel.
        /// </summary>
        internal class MapForTag
        {
            public Guid TagId { get; set; }
            public Func<UploadBidirFileModel, UploadFileModel> Map { get; set; }

        }
    }
}
