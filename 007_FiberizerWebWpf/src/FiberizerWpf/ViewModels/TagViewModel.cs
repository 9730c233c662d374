/*
 * View model for one collection in a tree of tags, holding the Id and Name taken from an
 * ApiCollection and an optional Parent. File paging and file-position queries go to the current
 * DataStore, keyed by the collection Id. Tree, sharing and clipboard commands are forwarded to the
 * shell and to the collection operations, both resolved from the IoC container when the object is
 * created. FlattenCopyWithRename walks this tag and every descendant and pages through each one's
 * files. It loads data for SOR files that lack it and hands the resulting list of paths and
 * metadata to a FlattenCopyRenamer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Fiberizer.Dal.Models;
using FiberizerApi.DAL.Models;
using FiberizerApi.Shared.Models;
using FiberizerShared;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.ViewModels.Files;
using FiberizerWeb.ViewModels.UIOps;
using Brasazo.SorExaminer.DomainModel.Sor;
using Brasazo.SorExaminer.OtdrDataFormat;

namespace FiberizerWeb.ViewModels
{
    [DebuggerDisplay("Name = {Name}, Id = {Id}")]
    public class TagViewModel : StrongCollectionViewModel<TagViewModel>
    {
        public ShellViewModel Shell { get { return _shell; } }

        /// <summary>
        /// Both fields are resolved in field initializers, so the container must be configured
        /// before any tag is constructed.
        /// </summary>
        readonly ShellViewModel _shell = IoC.Get<ShellViewModel>();
        protected readonly CollectionOperations CollectionOps = IoC.Get<CollectionOperations>();

        public TagViewModel(ApiCollection apiCollection)
        {
            Id = apiCollection.Id;
            Name = apiCollection.Name;
        }

        public TagViewModel(TagViewModel parent, ApiCollection apiCollection)
            : this(apiCollection)
        {
            Parent = parent;
        }

        public override bool CanShowFiles
        {
            get { return true; }
        }

        public override bool CanGetFilePosition
        {
            get { return true; }
        }

        public override async Task<PagingFilesResult> GetFiles(GetFilesInfo info, FileQuerySettings querySettings)
        {
            return CollectionViewModel.FromApiResult(await DataStore.Current.GetCollectionFiles(Id, info, querySettings));
        }

        public override async Task<int> GetFilePosition(Guid fileId)
        {
            var filesPanel = IoC.Get<FilesPanelViewModel>();
            // Uses the files panel's current query settings instead of taking settings from the
            // caller.
            return await DataStore.Current.GetFilePositionInCollection(Id, fileId, filesPanel.CreateFileQuerySettings());
        }

        public TagViewModel Parent { get; set; }

        public async Task AddCollection()
        {
            await CollectionOps.AddCollection();
        }

        public async Task AddFiles()
        {
            await Shell.UploadFiles();
        }

        public virtual async Task FlattenCopyWithRename()
        {
            var flattenCopyRenamer = new FlattenCopyRenamer
            {
                InitialCollection = this,
                GetSourceFiles = async () =>
                {
                    var fileQuerySettings = new FileQuerySettings(null, "Name");
                    var sourceFiles = new List<FileIdSourcePathAndMetadata>();
                    // The root tag is listed with a null path, so its own files keep just their
                    // file name. Descendants get prefixes built by Path.Combine; for example, tags
                    // Cables then A give Cables\A\trace.sor.
                    var tagsAndPaths = new List<TagAndPath>
                            {
                                new TagAndPath { Tag = this }
                            };
                    FlattenAndStoreInList(null, this, tagsAndPaths);

                    foreach (var item in tagsAndPaths)
                    {
                        // Pages hold 100 files and are numbered from 1, with at most 1000 pages
                        // per tag. The loop stops on an empty page or once Count is no greater
                        // than the files covered so far. With Count 250, pages 1, 2 and 3 are
                        // read, and the loop breaks after page 3 because 250 <= 300.
                        for (int i = 0; i < 1000; ++i)
                        {
                            var filesOfTag = await item.Tag.GetFiles(new GetFilesInfo(i + 1, 100), fileQuerySettings);
                            if (filesOfTag.Count == 0)
                                break;
                            var sorFiles = filesOfTag.Files.OfType<SorFileViewModel>().ToArray();
                            // Files without data are loaded in parallel first, since the metadata
                            // below dereferences Data.
                            var notLoaded = sorFiles.Where(f => f.Data == null).ToArray();
                            if (notLoaded.Length > 0)
                                await Task.WhenAll(notLoaded.Select(f => f.LoadData(false)).ToArray());
                            foreach (var file in sorFiles)
                            {
                                var data = file.Data;
                                var timestamp = new DateTimeOffset(data.TimeStampUtc, TimeSpan.Zero); 
                                var localTimestamp = timestamp.ToLocalTime();
                                // The metadata is positional: job, cable, fiber, group, name and
                                // extension come first. Then come the wavelength, the pulse width
                                // with no decimals, the local date and time, both locations and
                                // the operator. The last entry is AB or BA for the measurement
                                // direction.
                                sourceFiles.Add(new FileIdSourcePathAndMetadata
                                {
                                    Id = file.Id,
                                    SourcePath = string.IsNullOrEmpty(item.Path) ? file.Name + file.Extension : Path.Combine(item.Path, file.Name + file.Extension),
                                    Metadata = new[] {
                                    data.Job, data.CableId, data.FiberId,
                                    data.Group, file.Name, file.Extension,
                                    data.NominalWavelength.ToString(), data.FixedParametersPulseWidth.ToString("F0"),
                                    localTimestamp.ToString("yyyy-MM-dd"), localTimestamp.ToString("HH-mm"),
                                    data.OriginatingLocation, data.TerminatingLocation, data.Operator,
                                    data.MeasurementDirection == MeasurementDirection.A2B ? "AB" : "BA"
                                } });
                            }
                            if (filesOfTag.Count <= (i + 1) * 100)
                                break;
                        }
                    }
                    return sourceFiles;
                }
            };
            await flattenCopyRenamer.Run();
        }

        /// <summary>
        /// Depth-first pre-order walk: each child is added before its own children, and its path
        /// combines the parent path with the child's Name.
        /// </summary>
        void FlattenAndStoreInList(
            string tagPath, 
            TagViewModel tag, 
            List<TagAndPath> result)
        {
            foreach (var childTag in tag.Childs)
            {
                var path = string.IsNullOrEmpty(tagPath) ? childTag.Name : Path.Combine(tagPath, childTag.Name);
                result.Add(new TagAndPath { Path = path, Tag = childTag });
                this.FlattenAndStoreInList(path, childTag, result);
            }
        }

        public virtual async Task RemoveTag()
        {
            await CollectionOps.DeleteCollection(this);
        }

        public virtual async Task RenameTag()
        {
            await CollectionOps.RenameCollection(this);
        }

        public async Task CreateBidirLinks()
        {
            await Shell.CreateBidirLinks(this);
        }

        public virtual async Task MoveTag()
        {
            await CollectionOps.MoveCollection(this);
        }

        public async Task GetSharedLink()
        {
            await Shell.GetShareAndShowDialog(Id, true);
        }

        public async Task Download()
        {
            await Shell.DownloadCollection(Id, Name);
        }

        public void Copy()
        {
            Shell.CopyCollection(this);
        }

        public async Task Paste()
        {
            await Shell.Paste(Id);
        }
    }

    struct TagAndPath
    {
        public string Path { get; set; }
        public TagViewModel Tag { get; set; }
    }
}
