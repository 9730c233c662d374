using Fiberizer.Common;
using FiberizerWeb.DocumentManagement.Documents;

namespace FiberizerWeb.ViewModels.Dialogs
{
    // Chooses the area and the trace offsets of a bidirectional pair's image in a report part.
    public class ZoomBidirAreaDialogViewModel : ScreenDialogViewModel
    {
        /// <summary>
        /// Null until a caller sets it; the class gives it no default.
        /// </summary>
        public BidirDocumentViewModel BidirDocumentViewModel { get; set; }
    }
}
