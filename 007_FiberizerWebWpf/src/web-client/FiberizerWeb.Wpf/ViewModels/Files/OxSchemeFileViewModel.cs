/*
 * Edits a scheme document whose body is XML bytes read and written by SchemeViewModelProvider.
 * LoadData fetches the bytes into _source and builds the SchemeViewModel. ReloadFromSource cleans
 * up the current scheme and rebuilds from _source, and Save writes the scheme back and then
 * updates _source. Discard is not supported.
 */
using FiberizerShared;
using FiberizerWeb.DocumentManagement.Documents;
using FiberizerWeb.Utils;
using Languages;
using Brasazo.SorExaminer.DomainModel.Sor;
using SchemeEditor.Infrastucture;
using SchemeEditor.ViewModels;
using SchemeEditorShared.V2;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FiberizerWeb.ViewModels.Files
{
    public class OxSchemeFileViewModel : FileViewModel
    {
        #region Properties

        private byte[] _source;

        public SchemeViewModel SchemeViewModel { get; set; }

        public override string Filter => "Brasazo Scheme Files (.oxscheme)|*.oxscheme|All Files (*.*)|*.*";

        public override string Extension => ".oxscheme";

        public override bool CanEdit => true;

        public override IKeyEventsProvider KeyEventsProvider
        {
            get
            {
                throw new System.NotSupportedException();
            }
        }
        #endregion Properties

        #region Overrides of FileViewModel

        public override IEnumerable<SorFileViewModel> GetRelatedSor()
        {
            // Keeps right relations whose type is a scheme source or generated from a scheme, and
            // casts each right file to SorFileViewModel, so every such relation must point at a
            // SOR file view model.
            return RightRelations.Where(x => x.Type.ToRelationType().IsSchemeSourceOrGeneratedFromScheme()).Select(pdfRelated => (SorFileViewModel)pdfRelated.RightFile);
        }

        #endregion
        public async Task GenerateSor()
        {
            // Shows an error and stops when the MyInstruments collection has no children, so the
            // shell is never asked to generate.
            if (!ShellViewModel.CollectionsPanel.MyInstruments.Children.Any())
            {
                await ShellViewModel.MessageBoxService.ShowError(Strings.IDS_No_OTDR_in_MyInstruments, Strings.IDS_No_OTDR_available);
                return;
            }
            await ShellViewModel.GenerateSor(this);
        }

        public override async Task LoadData()
        {
            _source = await GetDataAsync();
            InitSchemeViewModel();
        }

        public override void ReloadFromSource()
        {
            SchemeViewModel?.Cleanup();
            InitSchemeViewModel();
        }

        public override void Discard()
        {
            throw new System.NotSupportedException();
        }

        private void InitSchemeViewModel()
        {
            // Standard fiber types are refreshed before the bytes are parsed, and Creator is set
            // before Initialize runs on the new scheme.
            StandardFibersHelper.UpdateStandardFiberTypesFromProtoFibers();

            SchemeViewModel = SchemeViewModelProvider.FromXmlBytes(_source);
            SchemeViewModel.Creator = this;
            SchemeViewModel.Initialize();
        }

        public override async Task Save()
        {
            var data = SchemeViewModelProvider.ToXmlBytes(SchemeViewModel);
            await DataStore.Current.UpdateFileBody(Id, data);
            _source = data;
        }
    }
}
