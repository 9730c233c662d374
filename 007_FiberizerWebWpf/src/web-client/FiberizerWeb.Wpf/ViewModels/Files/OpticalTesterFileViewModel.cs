/*
 * Edits an optical tester document stored as UTF-8 JSON that deserializes to ApiOpticalTester.
 * LoadData fetches the body into _source and picks the editor view model by whether the model has
 * sweep tables. ReloadFromSource and Discard rebuild the editor from _source, and Save writes the
 * serialized editor back to the same file Id. SaveAs instead asks for a name and uploads the
 * current content as a new file in the selected tag, leaving this file's Id and _source unchanged.
 */
using Caliburn.Micro;
using FiberizerApi.Shared;
using FiberizerApi.Shared.Models.OpticalTester;
using FiberizerShared;
using FiberizerWeb.Abstract;
using FiberizerWeb.DocumentManagement.Documents;
using FiberizerWeb.Utils;
using FiberizerWeb.ViewModels.Dialogs;
using Languages;
using Newtonsoft.Json;
using Brasazo.OtdrDataFormat;
using SorSerialization = Brasazo.OtdrDataFormat.SorSerialization;
using Brasazo.SorExaminer.DomainModel.Sor;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fiberizer.Common;

namespace FiberizerWeb.ViewModels.Files
{
    public class OpticalTesterFileViewModel : FileViewModel
    {
        #region Properties

        private byte[] _source;

        public OpticalTesterViewModelBase OpticalTesterViewModel { get; set; }

        /// <summary>
        /// Loads the document on first use, then reports whether the newer editor class was chosen,
        /// which happens when the model has at least one sweep table.
        /// </summary>
        public async Task<bool> IsNewFormat()
        {
            if (OpticalTesterViewModel == null)
            {
                await LoadData();
            }

            return OpticalTesterViewModel is OpticalTesterViewModel2;
        }
        #endregion Properties

        public override string Filter => "Fiberscope files (.oxlts)|*.oxlts|All Files (*.*)|*.*";

        public override string Extension => ".oxlts";

        public override bool CanEdit => true;

        public override IKeyEventsProvider KeyEventsProvider
        {
            get
            {
                throw new System.NotSupportedException();
            }
        }

        #region Static Methods

        internal static ApiOpticalTester DeserializeOpticalTester(byte[] source)
        {
            // Decodes the bytes as UTF-8 and parses them with the shared JSON serializer settings.
            return JsonConvert.DeserializeObject<ApiOpticalTester>(
                SorSerialization.Encoding.UTF8.GetString(source), JsonSettings.SerializerSettings);
        }
        #endregion Static Methods

        public override async Task LoadData()
        {
            _source = await GetDataAsync();
            OpticalTesterViewModel = Create(_source);
        }

        public override void ReloadFromSource()
        {
            OpticalTesterViewModel = Create(_source);
        }

        public override void Discard()
        {
            ReloadFromSource();

            IoC.Get<FilesPanelViewModel>().LoadOpticalTesterDocument(OpticalTesterViewModel);
            OpticalTesterViewModel.NotifyIsEditing();
        }

        public override async Task Save()
        {
            var newJson = JsonConvert.SerializeObject(OpticalTesterViewModel.ToApiOpticalTester(), JsonSettings.SerializerSettings);
            var newData = SorSerialization.Encoding.UTF8.GetBytes(newJson);
            await DataStore.Current.UpdateFileBody(Id, newData);
            // Updated only after the upload returns, so a failed save leaves the previously saved
            // bytes for Discard.
            _source = newData;
        }

        public override async Task<bool> SaveAs()
        {
            var collectionsPanelVm = IoC.Get<CollectionsPanelViewModel>();
            // Null when the selected collection is not a TagViewModel; the null Id is then passed
            // on to both the name lookup and the upload.
            var tag = collectionsPanelVm.SelectedCollection as TagViewModel;

            try
            {
                var allFilesNames = await DataStore.Current.GetFileNamesWithExtension(tag?.Id, Extension);
                // The current name is taken out of the list of used names, so NameAlreadyUsedRule
                // does not reject the name the dialog starts with.
                allFilesNames.Remove(Name);

                var saveAsDialogVm = new RenameDialogViewModel(Strings.IDS_Save_as, Name)
                    {
                        OkText = Strings.IDS_Save
                    }
                    .AddNameValidationRule(new NameAlreadyUsedRule(allFilesNames))
                    .Initialize();

                await IoC.Get<IWindowManager>().ShowDialogAsync(saveAsDialogVm);

                if (saveAsDialogVm.IsOkPressed)
                {
                    // The copy gets a fresh Guid, is zipped and uploaded through RunSafelySave,
                    // and is then selected in the files panel by that new Id.
                    await IoC.Get<IExceptionHandler>().RunSafelySave(async () =>
                    {
                        var newJson = JsonConvert.SerializeObject(OpticalTesterViewModel.ToApiOpticalTester(), JsonSettings.SerializerSettings);
                        var newData = SorSerialization.Encoding.UTF8.GetBytes(newJson);
                        var fileId = System.Guid.NewGuid();

                        await DataStore.Current.UploadFiles(tag?.Id, new List<UploadFileModel>
                        {
                            new UploadFileModel
                            {
                                Id = fileId,
                                Name = saveAsDialogVm.Name,
                                Extension = Extension,
                                ZippedData = ZipUtility.Zip(newData)
                            }
                        }, fsSync: true);
                        await IoC.Get<FilesPanelViewModel>().SelectFileAsync(collectionsPanelVm.SelectedCollection, fileId);
                    });
                }

                // Returns whether the dialog was confirmed; an exception thrown in this block is
                // logged and gives false.
                return saveAsDialogVm.IsOkPressed;
            }
            catch (System.Exception e)
            {
                IoC.Get<IApplicationLogger>().Error(e, "Cannot save file");
            }

            return false;
        }

        private OpticalTesterViewModelBase Create(byte[] source)
        {
            var model = DeserializeOpticalTester(source);
            // A null or empty SweepTables means the old format and OpticalTesterViewModel; one or
            // more tables selects OpticalTesterViewModel2.
            var isOldFormat = (model.SweepTables?.Count ?? 0) == 0;
            if (isOldFormat)
            {
                return new OpticalTesterViewModel(this, model);
            }
            else
            {
                return new OpticalTesterViewModel2(this, model);
            }
        }
    }
}
