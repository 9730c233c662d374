/*
 * Base view model for a stored file in the files panel. It keeps the file's Id and metadata with
 * change notification, reads and caches the body through the shared DataStore by Id, and turns
 * user commands into calls on the owning FilesPanelViewModel or the ShellViewModel. Each subclass
 * supplies the extension, dialog filter, save, reload and discard behaviour for one document kind,
 * while LoadData and SaveAs throw unless overridden. The relation lists are filled from outside or
 * by ReloadRightRelations, and GetAllRelations labels and sorts the related files.
 */
using AutoMapper;
using Caliburn.Micro;
using Fiberizer.Common;
using FiberizerWeb.Abstract;
using FiberizerWeb.AbstractUi.Document;
using FiberizerWeb.DocumentManagement.Documents;
using FiberizerWeb.DocumentManagement.Nodes;
using FiberizerWeb.Models;
using FiberizerWeb.Shared.Infrastructure;
using FiberizerWeb.Utils;
using FiberizerWeb.ViewModels.Dialogs;
using FiberizerWeb.ViewModels.Filter;
using InventoryProj.Common.PCL.Utils;
using Languages;
using Newtonsoft.Json;
using Brasazo.OtdrDataFormat;
using SchemeEditor.Infrastucture;
using SchemeEditor.ViewModels;
using SchemeEditorShared.V2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using FiberizerApi.Shared.Models.LinkMap;
using FiberizerShared;
using FiberizerWeb.DocumentManagement.Documents.VScout;
using Brasazo.SorExaminer.DomainModel.Sor;
using Size = System.Windows.Size;

namespace FiberizerWeb.ViewModels.Files
{
    public abstract class FileViewModel : PropertyChangedBase, IFileEditor, IHaveName
    {
        /// <summary>
        /// Resolved once, when the type is first used, so the IoC container must be configured
        /// before any file view model is touched; every instance and subclass shares this one
        /// store.
        /// </summary>
        protected static readonly DataStore DataStore = IoC.Get<DataStore>();

        public abstract IKeyEventsProvider KeyEventsProvider { get; }
        public abstract string Filter { get; }
        public abstract string Extension { get; }
        public abstract void ReloadFromSource();
        public abstract void Discard();
        public abstract Task Save();

        #region fields

        private string _name;
        private DateTime _lastModified;
        private bool _isChecked;

        private string _uiParameters;
        private ParametersDictionary _properties;
        private string _relationInfo;
        private bool _isDirty;

        #endregion

        public FilesPanelViewModel Owner { get; set; }
        public ShellViewModel ShellViewModel { get; set; }

        /// <summary>
        /// Pulls the shell and the files panel from the container at construction, and starts with
        /// an empty ParametersDictionary so Properties is not null before UiParameters is assigned.
        /// </summary>
        protected FileViewModel()
        {
            ShellViewModel = IoC.Get<ShellViewModel>();
            Owner = IoC.Get<FilesPanelViewModel>();
            Properties = new ParametersDictionary();
        }

        public Guid Id { get; set; }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name == value)
                {
                    return;
                }

                _name = value;
                NotifyOfPropertyChange(() => Name);
            }
        }

        public DateTime LastModified
        {
            get { return _lastModified; }
            set
            {
                if (_lastModified == value)
                {
                    return;
                }

                _lastModified = value;
                NotifyOfPropertyChange(() => LastModified);
                // LastModifiedDateStr is derived from this value, so its binding is told to
                // refresh as well.
                NotifyOfPropertyChange(() => LastModifiedDateStr);
            }
        }

        /// <summary>
        /// Converts the stored time to local time and formats it with the general date/time pattern
        /// of the current culture.
        /// </summary>
        public string LastModifiedDateStr =>
            $"{LastModified.ToLocalTime():G}";

        public virtual bool IsReferenceTrace
        {
            get { return false; }
        }

        public List<RelationModel> RightRelations { get; set; }
        public List<RelationModel> LeftRelations { get; set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked == value)
                {
                    return;
                }

                _isChecked = value;
                NotifyOfPropertyChange(() => IsChecked);
            }
        }

        /// <summary>
        /// Raw UI parameter text; each assignment parses it as XML into Properties with no equality
        /// check, so setting the same text parses it again.
        /// </summary>
        public string UiParameters
        {
            get { return _uiParameters; }
            set
            {
                _uiParameters = value;

                Properties = ParametersDictionary.ParseXmlString(_uiParameters);
            }
        }

        public ParametersDictionary Properties
        {
            get { return _properties; }
            // Only the constructor and UiParameters replace the dictionary; the check is by
            // reference, so notification fires only when a different instance arrives.
            private set
            {
                if (value == _properties)
                {
                    return;
                }

                _properties = value;
                NotifyOfPropertyChange(() => Properties);
            }
        }

        public string RelationInfo
        {
            // GetAllRelations stores a localisation id here, and it is translated on each read
            // rather than when stored.
            get { return _relationInfo.Translate(); }
            set
            {
                if (value == _relationInfo)
                {
                    return;
                }

                _relationInfo = value;
                NotifyOfPropertyChange(() => RelationInfo);
            }
        }

        public bool IsDirty
        {
            get { return _isDirty; }
            set
            {
                if (value.Equals(_isDirty))
                {
                    return;
                }

                _isDirty = value;
                NotifyOfPropertyChange(() => IsDirty);
            }
        }

        /// <summary>
        /// Asks the DataStore on every read and raises no change by itself, so GetDataAsync and
        /// ResetFileBodyCache raise it by hand.
        /// </summary>
        public bool IsCached => DataStore.Current.IsFileBodyCached(Id);
        
        public virtual string AdditionalInfo => string.Empty;
        public virtual bool CanEdit => false;

        /// <summary>
        /// Subclasses that open documents override this; the base throws NotSupportedException.
        /// </summary>
        public virtual Task LoadData()
        {
            throw new NotSupportedException();
        }

        public virtual Task<bool> SaveAs()
        {
            throw new NotSupportedException();
        }

        public virtual IEnumerable<SorFileViewModel> GetRelatedSor()
        {
            return Enumerable.Empty<SorFileViewModel>();
        }

        /// <summary>
        /// Reads the body through the DataStore by Id, then raises IsCached so bindings re-read the
        /// cache state after the fetch.
        /// </summary>
        public async Task<byte[]> GetDataAsync()
        {
            var data = await DataStore.Current.GetFileBody(Id);
            NotifyOfPropertyChange(nameof(IsCached));
            return data;
        }

        public async Task UpdateFileUiParametersAsync()
        {
            await DataStore.Current.UpdateFileUiParameters(Id, UiParameters);
        }

        public async Task ReloadRightRelations()
        {
            // Fetches the file record again and replaces only RightRelations; LeftRelations keeps
            // its earlier value.
            RightRelations = (await DataStore.Current.GetFile(Id, true, true)).RightRelations;
        }

        /// <summary>
        /// Needs RightRelations and LeftRelations to be set. Each related file's RelationInfo is
        /// written with a label from the relation type and the side the related file sits on, so
        /// the related view models themselves are changed. Left files are concatenated before right
        /// ones, and the whole list is then ordered by a natural-sort key of Name; OrderBy is
        /// stable, so files with equal keys keep left-before-right order.
        /// </summary>
        public List<FileViewModel> GetAllRelations()
        {
            var result = new List<FileViewModel>();
            foreach (var relation in RightRelations)
            {
                var file = relation.RightFile;
                file.RelationInfo =
                    relation.Type.ToRelationType().ToStringLocId(isLeft: false);

                result.Add(file);
            }

            var leftFiles = new List<FileViewModel>();
            foreach (var relation in LeftRelations)
            {
                var file = relation.LeftFile;
                file.RelationInfo =
                    relation.Type.ToRelationType().ToStringLocId(isLeft: true);
                leftFiles.Add(file);
            }

            return leftFiles.Concat(result).OrderBy(x => NaturalSortEncoder.Encode(x.Name)).ToList();
        }

        public bool CanLocateFile
        {
            get
            {
                // Locating is offered only when the panel's selected collection is one of these
                // five view-model types.
                var v = Owner.SelectedCollection;
                return
                    v is RootReportTagViewModel ||
                    v is ReportTagViewModel ||
                    v is FilterViewModel ||
                    v is RootInstrumentsViewModel ||
                    v is OtdrViewModel;
            }
        }

        #region commands

        /// <summary>
        /// Both navigation commands go through the panel with this Id; GoToRelatedFile passes
        /// forceReload false and LocateFile passes true.
        /// </summary>
        public async Task GoToRelatedFile()
        {
            await Owner.GoToRelatedFile(Id, forceReload: false);
        }

        public async Task LocateFile()
        {
            await Owner.GoToRelatedFile(Id, forceReload: true);
        }

        public void Deselect(System.Collections.ObjectModel.ObservableCollection<FileViewModel> source)
        {
            Owner.DeselectChecked(this, source);
        }
        /// <summary>
        /// Drops the cached body for this Id and raises IsCached, because its getter sends no
        /// notification of its own.
        /// </summary>
        public void ResetFileBodyCache()
        {
            DataStore.Current.ResetFileBodyCache(Id);
            NotifyOfPropertyChange(() => IsCached);
        }

        public void Edit()
        {
            Owner.StartEdit(this);
        }

        public void RightSelect()
        {
            Owner.RightSelect(this);
        }

        /// <summary>
        /// These file commands only hand this view model or its Id to the shell, which carries out
        /// the removal, rename, copy, share-link dialog and download.
        /// </summary>
        public async Task DeleteFile()
        {
            await ShellViewModel.RemoveFile(this);
        }

        public async Task RenameFile()
        {
            await ShellViewModel.RenameFile(this);
        }

        public void CopyFile()
        {
            ShellViewModel.CopyFile(this);
        }

        public async Task GetSharedLink()
        {
            await ShellViewModel.GetShareAndShowDialog(Id, isCollection: false);
        }

        public void Download()
        {
            ShellViewModel.DownloadFile(this);
        }

        #endregion
    }
}
