/*
 * Base for link-map view models: it holds the element list and the preview flag behind change
 * notifications, keeps the file editor as Creator, and leaves conversion back to an ApiLinkMap to
 * subclasses.
 */
using Caliburn.Micro;
using FiberizerApi.Shared.Models.LinkMap;
using InventoryProj.Common.PCL;
using System.Linq;
using FiberizerWeb.AbstractUi.Document;
using FiberizerWeb.ViewModels.VScout;

namespace FiberizerWeb.DocumentManagement.Documents.VScout
{
    public abstract class LinkMapViewModelBase : EditingViewModel
    {
        private bool _isPreviewMode;
        private System.Collections.ObjectModel.ObservableCollection<IVScoutElement> _vScoutElements;

        public IHaveName Creator { get; }

        public bool IsPreviewMode
        {
            get { return _isPreviewMode; }
            set
            {
                if (_isPreviewMode == value) return;
                _isPreviewMode = value;
                NotifyOfPropertyChange(nameof(IsPreviewMode));
            }
        }
        
        public System.Collections.ObjectModel.ObservableCollection<IVScoutElement> VScoutElements
        {
            get { return _vScoutElements; }
            set
            {
                if (_vScoutElements == value) return;
                _vScoutElements = value;
                NotifyOfPropertyChange(nameof(VScoutElements));
            }
        }

        protected LinkMapViewModelBase(IFileEditor fileEditor) : base(fileEditor)
        {
            Creator = fileEditor;
        }

        public abstract ApiLinkMap ToApiLinkMap();

        /// <summary>
        /// Only events of VScoutConnectorViewModel elements contribute. Duplicates and zero are
        /// dropped, and the remaining wavelengths keep first-seen order as doubles.
        /// </summary>
        public virtual double[] GetDefinedWavelengths()
        {
            return VScoutElements.OfType<VScoutConnectorViewModel>().SelectMany(c => c.Events.Select(e => e.Wavelength)).Distinct().Where(w => w != 0).Select(w => (double)w).ToArray();
        }
    }
}
