/*
 * Bundles one document with a five-marker and a two-marker tab view model and points both tabs at
 * that document. CreateContext builds both tabs before calling Init, which writes into them.
 */
using FiberizerWeb.DocumentManagement.Documents;

namespace Brasazo.SorExaminer.InputModes
{
    public class InputContext
    {
        public DocumentViewModel Doc { get; private set; }

        public FiveMarkersViewModel FiveMarkersTab { get; set; }
        public TwoMarkersViewModel TwoMarkersTab { get; set; }

        public void Init(DocumentViewModel doc)
        {
            // A null document leaves Doc and both tabs unchanged, so CreateContext() with no
            // argument gives an empty context.
            if (doc == null)
                return;

            Doc = doc;
            // Both tabs must already be set, or these assignments throw.
            FiveMarkersTab.Document = doc;
            TwoMarkersTab.Document = doc;
        }

        public override string ToString()
        {
            if (Doc != null)
                return "InputContext for " + Doc.Metainfo.Name;
            return "Empty InputContext";
        }

        public static InputContext CreateContext(DocumentViewModel document = null)
        {
            var result = new InputContext
            {
                FiveMarkersTab = new FiveMarkersViewModel(),
                TwoMarkersTab = new TwoMarkersViewModel()
            };
            // Init runs after the initializer because it needs both tabs to exist.
            result.Init(document);
            return result;
        }
    }
}
