using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using FiberizerShared;
using FiberizerWeb.Abstract;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.ViewModels;
using Fiberizer.Common;
using Fiberizer.Dal.Models;
using SchemeEditor.Wpf.ViewModels;
using Languages;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using PropertyObserver = Brasazo.SharedCommons.Mvvm.PropertyObserver;

namespace FiberizerWeb.ViewModels.Dialogs
{
    /// <summary>
    /// Provides functionality to change names of a set of SOR files according to a chosen rename pattern
    /// and copy them into a destination collection with new names.
    /// Callers of the dialog should provide the dialog with a set of source files (see <see cref="FileIdSourcePathAndMetadata"/>),
    /// a destination project and collection, and a lambda to select a destination project and collection the user wants to copy the SOR files to
    /// (the last one is optional).
    /// <see cref="_sourceFiles"/> are read-only and contain the source path for each file and the metadata of each file.
    /// Property <see cref="RenameMask"/> stores the chosen pattern and users can edit it at any time. The whole dialog is updated immediately
    /// as the user changes this mask. If the source set of files contains both SOR files and files of other types, the
    /// <see cref="OnlySorFiles"/> option is shown so that the operation can be applied only to SOR files.
    /// User can switch between destination project/collection and the current one with the help of 
    /// <see cref="SelectDestinationProjectAndCollectionFunc"/> and the property <see cref="DestinationProjectAndCollection"/>.
    /// Changing the destination forces an update so that <see cref="_filesInDestinationFolder"/>
    /// are updated as well.
    /// </summary>
    public class MultiRenameFilesDialogViewModel: ScreenDialogViewModel, IDisposable
    {
        private const int PageCountLimit = 1000;
        private const int PageSize = 100;
        private readonly FileIdSourcePathAndMetadata[] _sourceFiles;
        private HashSet<string> _filesInDestinationFolder;
        private IDisposable _subscription;
        private static readonly FileQuerySettings FileQuerySettings = new FileQuerySettings(null, "Name");

        // indices of different parts of the file metadata entries
        public enum MetadataIndex
        {
            /// <summary>
            /// Each member's numeric value is its index into a Metadata array, so reordering
            /// members changes which entry every mask key reads. Metadata arrays need at least 14
            /// entries.
            /// </summary>
            Job,
            Cable,
            Fiber,
            Test,
            File,
            Extension,
            Wavelength,
            /// <summary>
            /// Formatted like 'N ns'
            /// </summary>
            Pulse,
            /// <summary>
            /// 'dd.mm.yyyy'
            /// </summary>
            Date,
            /// <summary>
            /// 'hh:mm:ss'
            /// </summary>
            Time,
            LocationA,
            LocationB,
            Operator,
            /// <summary>
            /// 'B' or 'A'
            /// </summary>
            Direction
        }

        #region bindable properties
        public SimpleParameterViewModel RenameMaskViewModel
        {
            get { return _renameMaskViewModel; }
            set
            {
                if (_renameMaskViewModel == value)
                    return;
                _renameMaskViewModel = value;
                NotifyOfPropertyChange(() => RenameMaskViewModel);
            }
        }
        private SimpleParameterViewModel _renameMaskViewModel;
        public FromToViewModel[] FromToCollection

        {
            get { return _fromToCollection; }
            set
            {
                if (_fromToCollection == value)
                    return;
                _fromToCollection = value;
                NotifyOfPropertyChange(() => FromToCollection);
                // Both dependent properties are computed from FromToCollection, so they are
                // notified here.
                NotifyOfPropertyChange(() => FromToCollectionIsEmpty);
                NotifyOfPropertyChange("OnlySorFilesInFromToCollection");
            }
        }
        private FromToViewModel[] _fromToCollection;

        public bool FromToCollectionIsEmpty
        {
            get { return (FromToCollection?.Length ?? 0) == 0; }
        }

        public bool OnlySorFilesInFromToCollection
        {
            get
            {
                var files = FromToCollection;
                return files != null && files.All(x => x.Metadata[(int) MetadataIndex.Extension]
                    .Equals(".sor", StringComparison.InvariantCultureIgnoreCase));
            }
        }

        public bool OnlySorFiles
        {
            get { return _onlySorFiles; }
            set
            {
                if (_onlySorFiles == value)
                    return;
                _onlySorFiles = value;
                NotifyOfPropertyChange(() => OnlySorFiles);
                // The collection must be rebuilt before the mask is applied, because
                // ApplyRenameMask iterates the new set.
                CreateFromToCollection();
                ApplyRenameMask();
            }
        }
        private bool _onlySorFiles;

        public bool ShouldShowOnlySorFilesCheckbox
        {
            get { return _shouldShowOnlySorFilesCheckbox; }
            set
            {
                if (_shouldShowOnlySorFilesCheckbox == value)
                    return;
                _shouldShowOnlySorFilesCheckbox = value;
                NotifyOfPropertyChange(() => ShouldShowOnlySorFilesCheckbox);
            }
        }
        private bool _shouldShowOnlySorFilesCheckbox;

        public string CopyToPath
        {
            get { return _copyToPath; }
            set
            {
                if (_copyToPath == value)
                    return;
                _copyToPath = value;
                NotifyOfPropertyChange(() => CopyToPath);
            }
        }
        private string _copyToPath;

        /// <summary>
        /// Provide this function to enable a user to specify a destination project/collection different from the current one.
        /// </summary>
        public Func<Task<ProjectAndCollection>> SelectDestinationProjectAndCollectionFunc { get; set; }

        /// <summary>
        /// Destination project/collection.
        /// </summary>
        public ProjectAndCollection DestinationProjectAndCollection
        {
            get { return _destinationProjectAndCollection; }
            set
            {
                if (_destinationProjectAndCollection == value)
                    return;
                _destinationProjectAndCollection = value;
                NotifyOfPropertyChange(() => DestinationProjectAndCollection);
            }
        }
        private ProjectAndCollection _destinationProjectAndCollection;
        #endregion
        public MultiRenameFilesDialogViewModel(List<FileIdSourcePathAndMetadata> sourceFiles)
        {
            // exclude below types since there is no basic use case for renaming scheme-related files
            this._sourceFiles = sourceFiles
                .Where(f => FileOpensWithoutRelations(f.Metadata[(int) MetadataIndex.Extension]))
                .ToArray();
            // create a rename mask viewmodel so that it can be displayed in UI
            RenameMaskViewModel = new SimpleParameterViewModel()
            {
                ParameterName = "rename mask",
                StringValue = "[job][cable][fiber][test][file]",
                // rename masks must not contain any prohibited symbols in them
                IsValid = s => s.IndexOfAny(NameProhibitedSymbolRule.ProhibitedSymbols) == -1,
                WhyNotValid = s =>
                {
                    var index = s.IndexOfAny(NameProhibitedSymbolRule.ProhibitedSymbols);
                    // Reports only the first prohibited character found.
                    return index != -1 ? string.Format(Strings.IDS_X_is_invalid_on_Win, s[index]) : null;
                }
            };
            // track user inputs and update the view immediately after any change in the rename mask or StringValue
            _subscription = PropertyObserver.CompositionObserver.TrackProp(RenameMaskViewModel)
                .RegisterHandler(p => p.StringValue, p => { if (!p.HasErrors) ApplyRenameMask(); else RefreshCanOk(); });
        }
        
        /// <summary>
        /// Load info about files that reside in <see cref="DestinationProjectAndCollection"/>. This includes temporary
        /// switching to the destination project.
        /// </summary>
        public async Task<MultiRenameFilesDialogViewModel> Initialize()
        {
            // Cleared first so that a failed load leaves every row conflicting instead of checking
            // against names from the previous destination.
            _filesInDestinationFolder = null;
            await IoC.Get<IExceptionHandler>()
                .RunSafely(BusyIndicatorState.Loading, async () =>
                {
                    await LoadAndCacheFilesFrom(DestinationProjectAndCollection);
                });
            // The checkbox is shown only when the set mixes SOR and non-SOR files. It must be set
            // before CreateFromToCollection, because the OnlySorFiles filter applies only while
            // the checkbox is shown.
            ShouldShowOnlySorFilesCheckbox = _sourceFiles.Any(src =>
                src.Metadata[(int) MetadataIndex.Extension].Equals(".sor", StringComparison.InvariantCultureIgnoreCase))
                && _sourceFiles.Any(src =>
                    !src.Metadata[(int) MetadataIndex.Extension].Equals(".sor", StringComparison.InvariantCultureIgnoreCase));
            // The collection must exist and the cache must be loaded before the mask is applied to
            // it.
            CreateFromToCollection();
            ApplyRenameMask();
            return this;
        }
        
        /// <summary>
        /// Change the destination project/collection and re-calculate target file names.
        /// Done only if <see cref="SelectDestinationProjectAndCollectionFunc"/> is provided.
        /// </summary>
        public async Task ChangeDestinationFolder()
        {
            var oldDestinationFolder = DestinationProjectAndCollection;
            if (SelectDestinationProjectAndCollectionFunc == null)
                return;
            // A null result means no selection was made, and nothing changes. Choosing the same
            // destination skips the reload.
            var pair = await SelectDestinationProjectAndCollectionFunc();
            if (pair != null)
            {
                if (!oldDestinationFolder.Equals(pair))
                {
                    DestinationProjectAndCollection = pair;
                    await Initialize();
                }
            }
        }

        public void Insert(string renamePart)
        {
            // Appending fires the mask handler, so the preview updates at once. Lowercasing is not
            // required for matching, since the key lookup ignores case.
            RenameMaskViewModel.StringValue += '[' + renamePart.ToLowerInvariant() + ']';
        }

        #region IDisposable
        public void Dispose()
        {
            // Safe to call more than once, since the field is cleared after disposal.
            _subscription?.Dispose();
            _subscription = null;
        }
        #endregion
        #region private static
        /// <summary>
        /// Exclude files that cannot be opened without related files
        /// </summary>
        private static bool FileOpensWithoutRelations(string extension)
        {
            return !extension.Equals(".bidir", StringComparison.InvariantCultureIgnoreCase)
                   && !extension.Equals(".compare", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Cache name of each file in the destination project. 
        /// </summary>
        private async Task LoadAndCacheFilesFrom(ProjectAndCollection projectAndCollection)
        {
            await SwitchToProjectDoSomethingAndSwitchBack(projectAndCollection.Project, async () =>
            {
                var files = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
                // get files from project and store names. To avoid overloading, get several pages (100 items each)
                for (var i = 0; i < PageCountLimit; i++)
                {
                    var pagingResult =
                        await projectAndCollection.Collection.GetFiles(new GetFilesInfo(i + 1, PageSize), FileQuerySettings);
                    // .bidir and .compare files are left out here, just as they are from the
                    // source set, so they never count as name conflicts.
                    files.AddRange(pagingResult.Files.Where(file => FileOpensWithoutRelations(file.Extension)).Select(file => file.Name + file.Extension));
                    if (pagingResult.Count <= (i + 1) * PageSize)
                        break;
                }
                // Assigned only after every page has loaded. If loading throws part way through,
                // the field stays null.
                _filesInDestinationFolder = files;
            });
        }
        
        private static async Task SwitchToProjectDoSomethingAndSwitchBack(Project project, Func<Task> something)
        {
            var viewModel = IoC.Get<ProjectToolbarViewModel>();
            if (viewModel.SelectedProject.Id == project.Id)
            {
                await something();
            }
            else
            {
                // The previously selected project is captured before switching so the finally
                // block can restore it.
                var oldProject = new Project() { Id = viewModel.SelectedProject.Id, IsLocal = viewModel.SelectedProject.IsLocalProject };
                try
                {
                    await CopyToDialogViewModel.SwitchTo(project);
                    await something();
                }
                finally
                {
                    // Runs even when the action throws, so the toolbar is always returned to the
                    // previously selected project.
                    await CopyToDialogViewModel.SwitchTo(oldProject);
                }
            }
        }
        #endregion
        #region private
       /// <summary>
        /// Generate FromToViewModels from _sourceFiles.
        /// </summary>
        private void CreateFromToCollection()
        {
            if (ShouldShowOnlySorFilesCheckbox)
            {
                // take different fields from _sourceFiles and OnlySorFiles options, create separate FromToViewModels
                FromToCollection = _sourceFiles.Where(item => !OnlySorFiles
                      || item.Metadata[5].Equals(".sor", StringComparison.InvariantCultureIgnoreCase))
                    .Select(src => new FromToViewModel()
                    {
                        Id = src.Id,
                        SourcePath = src.SourcePath,
                        Metadata = src.Metadata,
                        Job = src.Metadata[(int)MetadataIndex.Job],
                        Cable = src.Metadata[(int)MetadataIndex.Cable],
                        Fiber = src.Metadata[(int)MetadataIndex.Fiber],
                        Test = src.Metadata[(int)MetadataIndex.Test],
                        File = src.Metadata[(int)MetadataIndex.File] + src.Metadata[(int)MetadataIndex.Extension],
                        Wavelength = src.Metadata[(int)MetadataIndex.Wavelength],
                        Pulse = src.Metadata[(int)MetadataIndex.Pulse],
                        Date = src.Metadata[(int)MetadataIndex.Date],
                        Time = src.Metadata[(int)MetadataIndex.Time],
                        LocationA = src.Metadata[(int)MetadataIndex.LocationA],
                        LocationB = src.Metadata[(int)MetadataIndex.LocationB],
                        Operator = src.Metadata[(int)MetadataIndex.Operator],
                        Direction = src.Metadata[(int)MetadataIndex.Direction]
                    }).ToArray();
            }
            else
            {
                // no need to check fields according to OnlySorFiles options
                FromToCollection = _sourceFiles
                 .Select(src => new FromToViewModel()
                 {
                     Id = src.Id,
                     SourcePath = src.SourcePath,
                     Metadata = src.Metadata,
                     Job = src.Metadata[(int)MetadataIndex.Job],
                     Cable = src.Metadata[(int)MetadataIndex.Cable],
                     Fiber = src.Metadata[(int)MetadataIndex.Fiber],
                     Test = src.Metadata[(int)MetadataIndex.Test],
                     File = src.Metadata[(int)MetadataIndex.File] + src.Metadata[(int)MetadataIndex.Extension],
                     Wavelength = src.Metadata[(int)MetadataIndex.Wavelength],
                     Pulse = src.Metadata[(int)MetadataIndex.Pulse],
                     Date = src.Metadata[(int)MetadataIndex.Date],
                     Time = src.Metadata[(int)MetadataIndex.Time],
                     LocationA = src.Metadata[(int)MetadataIndex.LocationA],
                     LocationB = src.Metadata[(int)MetadataIndex.LocationB],
                     Operator = src.Metadata[(int)MetadataIndex.Operator],
                     Direction = src.Metadata[(int)MetadataIndex.Direction]
                 }).ToArray();
            }

            // If not all files are SOR, remove SOR-specific entries ([wavelength], etc)
            if (!OnlySorFilesInFromToCollection)
            {
                var mask = RenameMaskViewModel.StringValue;
                var isChanged = false;
                foreach (var key in new[] { "[wavelength]", "[pulse]", "[date]", "[time]" })
                {
                    int i;
                    while ((i = mask.IndexOf(key, StringComparison.InvariantCultureIgnoreCase)) >= 0)
                    {
                        mask = mask.Remove(i, key.Length);
                        isChanged = true;
                    }
                }

                // Assigning StringValue fires the mask handler, which already applies the mask
                // once. Callers then apply it again.
                if (isChanged)
                    RenameMaskViewModel.StringValue = mask;
            }
        }

        private void ApplyRenameMask()
        {
            // Materialized once so the mask is parsed once per update, not once per file.
            var parts = ParseRenameMask().ToArray();
            var newFilesCollection = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var fromTo in FromToCollection)
            {
                var newName = string.Empty;
                foreach (var fn in parts)
                {
                    newName += fn(fromTo);
                }
                // The original extension is always appended, so the mask can never change a file's
                // type. With the default mask, job "J1", cable "C2", fiber "3", test "T", file "f"
                // and extension ".sor" give "J1C23Tf.sor".
                newName += fromTo.Metadata[(int)MetadataIndex.Extension];   // file name suffix with format-specific file extension in any case
                
                fromTo.TargetPath = newName;
                // Only the second and later files with the same name are flagged as duplicates;
                // the first one is not. A null destination cache, meaning loading did not finish,
                // marks every row as conflicting, which keeps Ok disabled.
                fromTo.IsConflicting = newFilesCollection.Contains(newName) || _filesInDestinationFolder == null || _filesInDestinationFolder.Contains(newName);
                // The duplicate message takes precedence. When the cache is null, the message is
                // the "exists in target collection" one.
                fromTo.ConflictMessage = fromTo.IsConflicting ? (newFilesCollection.Contains(newName) ? "rename duplicate" : "such file exists in target collection") : null;
                newFilesCollection.Add(newName);
            }

            RefreshCanOk();
        }

        private void RefreshCanOk()
        {
            // An empty collection passes All, so Ok is enabled whenever the mask itself is valid.
            CanOk = !RenameMaskViewModel.HasErrors && FromToCollection.All(fromTo => !fromTo.IsConflicting);
        }

        /// <summary>
        /// Turns the mask into an ordered list of part generators: bracketed keys become metadata
        /// lookups and text outside brackets is copied as is. For example, "[job]_[fiber]" yields
        /// lookup(job), copy("_"), lookup(fiber). "[]" yields nothing, an unclosed "[key" at the
        /// end is dropped, and a stray ']' outside brackets is swallowed.
        /// </summary>
        private IEnumerable<Func<FromToViewModel, string>> ParseRenameMask()
        {
            var replaceKeyMode = false;
            var copyCharsMode = false;
            var replaceKey = string.Empty;
            var copyKey = string.Empty;
            foreach (var ch in RenameMaskViewModel.StringValue)
            {
                // Pending literal text is flushed before the current bracket is handled, so text
                // and keys keep their order in the result.
                if (copyCharsMode)
                {
                    if (ch == '[' || ch == ']')
                    {
                        yield return CreateCopyFunc(copyKey);
                        copyCharsMode = false;
                        copyKey = string.Empty;
                    }
                }

                // A second '[' inside a key does not reset the key collected so far, so "[a[b]" is
                // read as the key "ab".
                if (ch == '[')
                {
                    replaceKeyMode = true;
                }
                else if (ch == ']')
                {
                    if (replaceKeyMode && !string.IsNullOrEmpty(replaceKey))
                        yield return CreateReplaceFunc(replaceKey);
                    replaceKey = string.Empty;
                    replaceKeyMode = false;
                }
                else if (replaceKeyMode)
                {
                    replaceKey += ch;
                }
                else
                {
                    copyCharsMode = true;
                    copyKey += ch;
                }
            }

            if (copyCharsMode)
            {
                yield return CreateCopyFunc(copyKey);
            }
        }

        private static Func<FromToViewModel, string> CreateReplaceFunc(string replaceKey)
        {
            // The key is resolved on every call. Unknown keys produce an empty string rather than
            // an error, so a mistyped key silently drops out of the name.
            return fromTo => FromToViewModel.KeyToIndex.TryGetValue(replaceKey, out int i) ? fromTo.Metadata[i] : string.Empty;
        }

        private static Func<FromToViewModel, string> CreateCopyFunc(string copyKey)
        {
            return _ => copyKey;
        }
        #endregion
    }

    public class FromToViewModel : PropertyChangedBase
    {
        public static readonly Dictionary<string, int> KeyToIndex;

        static FromToViewModel()
        {
            // Mask keys are the enum names in lower case, such as "locationa" or "direction", and
            // are matched case-insensitively.
            KeyToIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (MultiRenameFilesDialogViewModel.MetadataIndex n in Enum.GetValues(typeof(MultiRenameFilesDialogViewModel.MetadataIndex)))
            {
                KeyToIndex.Add(n.ToString().ToLowerInvariant(), (int)n);
            }
        }

        public Guid Id { get; set; }
        /// <summary>
        /// Renaming reads values from this array by index, not from the named properties below.
        /// [file] returns the name without its extension, while File below includes it.
        /// </summary>
        public string[] Metadata { get; set; }
        public string Job { get; set; }
        public string Cable { get; set; }
        public string Fiber { get; set; }
        public string Test { get; set; }
        public string File { get; set; }
        public string Wavelength { get; set; }
        public string Pulse { get; set; }
        public string Date { get; set; }
        public string Time { get; set; }
        public string LocationA { get; set; }
        public string LocationB { get; set; }
        public string Operator { get; set; }
        public string Direction { get; set; }

        public string SourcePath

        {
            get { return _sourcePath; }
            set
            {
                if (_sourcePath == value)
                    return;
                _sourcePath = value;
                NotifyOfPropertyChange(() => SourcePath);
            }
        }
        private string _sourcePath;

        public string TargetPath
        {
            get { return _targetPath; }
            set
            {
                if (_targetPath == value)
                    return;
                _targetPath = value;
                NotifyOfPropertyChange(() => TargetPath);
            }
        }
        private string _targetPath;

        public bool IsConflicting
        {
            get { return _isConflicting; }
            set
            {
                if (_isConflicting == value)
                    return;
                _isConflicting = value;
                NotifyOfPropertyChange(() => IsConflicting);
            }
        }
        private bool _isConflicting;

        public string ConflictMessage
        {
            get { return _conflictMessage; }
            set
            {
                if (_conflictMessage == value)
                    return;
                _conflictMessage = value;
                NotifyOfPropertyChange(() => ConflictMessage);
            }
        }
        private string _conflictMessage;
    }

}
