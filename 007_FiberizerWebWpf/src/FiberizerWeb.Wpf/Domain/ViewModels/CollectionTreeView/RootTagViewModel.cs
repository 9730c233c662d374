/*
 * Root node of the user's own files and collections: it lists root files and finds file positions.
 * It sends the add-collection, upload, paste and synchronize commands to shell and operation
 * services, resolving them from the container at call time. FileSystemPath and IsLocalProject
 * describe the project's local folder, and both raise change notifications only when the value
 * actually changes.
 */
namespace FiberizerWeb.ViewModels
{
    using System;
    using System.Diagnostics;
    using System.Threading.Tasks;
    using FiberizerApi.Shared;
    using FiberizerShared;
    using Caliburn.Micro;
    using Fiberizer.Dal.Models;
    using FiberizerWeb.Utils;
    using FiberizerWeb.ViewModels.UIOps;

    public class RootTagViewModel : StrongCollectionViewModel<TagViewModel>
    {
        public override bool CanShowFiles => true;
        public override bool CanGetFilePosition => true;

        public override async Task<PagingFilesResult> GetFiles(GetFilesInfo info, FileQuerySettings querySettings)
        {
            return FromApiResult(await DataStore.Current.GetRootFiles(info, querySettings));
        }

        public override async Task<int> GetFilePosition(Guid fileId)
        {
            return await DataStore.Current.GetFilePositionInRoot(fileId, IoC.Get<FilesPanelViewModel>().CreateFileQuerySettings());
        }

        public ShellViewModel Shell => IoC.Get<ShellViewModel>();

        private string _fileSystemPath;
        public string FileSystemPath
        {
            get
            {
                return _fileSystemPath;
            }

            set
            {
                if (_fileSystemPath == value)
                {
                    return;
                }

                _fileSystemPath = value;
                NotifyOfPropertyChange(() => FileSystemPath);
            }
        }

        private bool _isLocalProject;
        public bool IsLocalProject
        {
            get
            {
                return _isLocalProject;
            }

            set
            {
                if (_isLocalProject == value)
                {
                    return;
                }

                _isLocalProject = value;
                NotifyOfPropertyChange(() => IsLocalProject);
            }
        }

        public async Task AddCollection()
        {
            await IoC.Get<CollectionOperations>().AddCollection();
        }

        public async Task AddFiles()
        {
            await IoC.Get<ShellViewModel>().UploadFiles();
        }

        public async Task Paste()
        {
            // Passes null as the paste target.
            await IoC.Get<ShellViewModel>().Paste(null);
        }

        public void OpenFolder()
        {
            // The path is passed to Process.Start unchanged, so FileSystemPath must be set before
            // this is called.
            Process.Start(FileSystemPath);
        }

        public void Synchronize()
        {
            // The call is not awaited here.
            IoC.Get<SynchronizationBus>().Synchronize();
        }
    }
}
