/*
 * Lets the user choose how markers appear on a document's trace view and applies each choice at
 * once. Assigning Document or changing SelectedShowMarkersMode both call ApplySelectedMarkersMode,
 * which clears or deactivates the current markers, then sets none, builds fixed markers at the
 * trace span's begin and end, or activates the two- or five-marker tab of the document's input
 * context. A document must be set before the mode changes, because applying reads it directly.
 */
using System;
using System.Windows;
using Fiberizer.Common;
using FiberizerWeb.DocumentManagement.Documents;
using FiberizerWeb.ViewModels.Files;
using Brasazo.PortableGeometry.Extensions;
using Brasazo.SorExaminer.InputModes;

namespace FiberizerWeb.ViewModels.Dialogs
{
    public class ZoomAreaDialogViewModel : ScreenDialogViewModel
    {
        private readonly SorFileViewModel _trace;
        private DocumentViewModel _document;
        /// <summary>
        /// Span begin and end is the starting mode, applied as soon as a document is assigned.
        /// </summary>
        private ShowMarkersMode _selectedShowMarkersMode = ShowMarkersMode.SpanBeginAndEnd;

        public ZoomAreaDialogViewModel(SorFileViewModel trace)
        {
            if (trace == null)
            {
                throw new ArgumentException("trace");
            }
            _trace = trace;
            CanOk = true;
        }

        public DocumentViewModel Document
        {
            get => _document;
            set
            {
                if (Equals(value, _document))
                {
                    return;
                }
                _document = value;
                ApplySelectedMarkersMode();
                NotifyOfPropertyChange(() => Document);
            }
        }

        /// <summary>
        /// A new array on each read, listing the modes in selector order.
        /// </summary>
        public ShowMarkersMode[] ShowMarkersModes
        {
            get
            {
                return new[]
                {
                    ShowMarkersMode.None,
                    ShowMarkersMode.SpanBeginAndEnd,
                    ShowMarkersMode.TwoPointLsa,
                    ShowMarkersMode.FivePointMarkers
                };
            }
        }

        public ShowMarkersMode SelectedShowMarkersMode
        {
            get => _selectedShowMarkersMode;
            set
            {
                if (_selectedShowMarkersMode == value)
                {
                    return;
                }
                _selectedShowMarkersMode = value;
                ApplySelectedMarkersMode();
                NotifyOfPropertyChange(() => SelectedShowMarkersMode);
                // BringToViewEvenlyVisibility is derived from the mode, so it needs its own
                // notification here.
                NotifyOfPropertyChange(() => BringToViewEvenlyVisibility);
            }
        }

        public Visibility BringToViewEvenlyVisibility =>
            SelectedShowMarkersMode == ShowMarkersMode.TwoPointLsa ||
            SelectedShowMarkersMode == ShowMarkersMode.FivePointMarkers
                ? Visibility.Visible
                : Visibility.Collapsed;

        private void ApplySelectedMarkersMode()
        {
            // Fixed markers are dropped rather than deactivated, so only other marker kinds
            // receive Deactivate before the new mode is set.
            if (Document.ActiveMarkersVm is FixedMarkersViewModel)
            {
                Document.ActiveMarkersVm = null;
            }
            Document.ActiveMarkersVm?.Deactivate();

            switch (_selectedShowMarkersMode)
            {
                case ShowMarkersMode.None:
                    Document.ActiveMarkersVm = null;
                    break;
                case ShowMarkersMode.SpanBeginAndEnd:
                    {
                        var spanBeginX = _trace.Data.Span.GetBeginOwt();
                        var spanEndX = _trace.Data.Span.GetEndOwt();
                        // Span positions in one-way time are mapped through EventsToNorm into the
                        // normalized x coordinates the fixed markers take.
                        var eventsToNorm = _document.MetaTrace.EventsToNorm;
                        Document.ActiveMarkersVm = new FixedMarkersViewModel(
                            eventsToNorm.TransformX(spanBeginX),
                            eventsToNorm.TransformX(spanEndX))
                        {
                            Document = Document
                        };
                        break;
                    }
                case ShowMarkersMode.TwoPointLsa:
                    Document.InputContext.TwoMarkersTab.Activate();
                    break;
                case ShowMarkersMode.FivePointMarkers:
                    Document.InputContext.FiveMarkersTab.Activate();
                    break;
            }
        }
    }
}
