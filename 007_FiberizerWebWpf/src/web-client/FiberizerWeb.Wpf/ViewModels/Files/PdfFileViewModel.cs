/*
 * Read-only entry for a PDF file: it supplies the dialog filter and extension and lists related
 * SOR files, while reload, discard, save and the key events provider all throw
 * NotSupportedException, and LoadData and CanEdit keep their base behaviour.
 */
using System.Collections;
using FiberizerShared;
using FiberizerWeb.DocumentManagement.Documents;
using Brasazo.SorExaminer.DomainModel.Sor;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FiberizerWeb.ViewModels.Files
{
    public class PdfFileViewModel : FileViewModel
    {
        public override string Filter => "Pdf Files (.pdf)|*.pdf|All Files (*.*)|*.*";

        public override string Extension => ".pdf";

        public override IEnumerable<SorFileViewModel> GetRelatedSor()
        {
            // Keeps right relations of embedded or generated types, and OfType drops any right
            // file that is not a SorFileViewModel.
            return RightRelations.Where(x => x.Type.ToRelationType().IsPdfEmbeddedOrGenerated()).Select(related => related.RightFile).OfType<SorFileViewModel>();
        }

        public override IKeyEventsProvider KeyEventsProvider
        {
            get
            {
                throw new System.NotSupportedException();
            }
        }

        #region Overrides of FileViewModel

        public override void ReloadFromSource()
        {
            throw new System.NotSupportedException();
        }

        public override void Discard()
        {
            throw new System.NotSupportedException();
        }

        public override Task Save()
        {
            throw new System.NotSupportedException();
        }
        #endregion
    }
}
