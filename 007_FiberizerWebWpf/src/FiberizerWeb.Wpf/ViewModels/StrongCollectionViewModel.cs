/*
 * Holds a tree node's children as a typed list, optionally loaded on first expansion. In lazy mode
 * Children shows a single placeholder item until LoadChildren succeeds. OnExpanded starts the
 * load; on failure it swaps the placeholder for an error item, and a later expansion retries. Once
 * loaded, Childs is filled, and its setter also raises Children so the tree switches to the real
 * list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace FiberizerWeb.ViewModels
{
    /// <summary>
    /// CollectionViewModel with strong typed children
    /// </summary>
    public class StrongCollectionViewModel<TChild> : CollectionViewModel where TChild : CollectionViewModel
    {
        private readonly bool _useLasyLoading;
        private bool _childrenLoaded;
        /// <summary>
        /// Stops a second expansion from starting another load while one is being awaited.
        /// </summary>
        private bool _childrenIsLoading;
        private CollectionViewModel _tmpChildren;
        private ObservableCollection<TChild> _childs;

        public StrongCollectionViewModel() : this(false)
        {
        }

        public StrongCollectionViewModel(bool useLasyLoading)
        {
            // Without lazy loading Childs starts empty; with it, Childs stays null until a load
            // succeeds, so RemoveChild needs a finished load.
            _useLasyLoading = useLasyLoading;
            if (_useLasyLoading)
            {
                _tmpChildren = new LoadingCollectionViewModel();
            }
            else
            {
                Childs = new ObservableCollection<TChild>();
            }
        }
        public ObservableCollection<TChild> Childs
        {
            get { return _childs; }
            set
            {
                if (Equals(value, _childs))
                    return;
                _childs = value;
                NotifyOfPropertyChange(() => Childs);
                NotifyOfPropertyChange(() => Children);
            }
        }

        // For compatibility
        public sealed override IEnumerable<CollectionViewModel> Children
        {
            get
            {
                if (_useLasyLoading && !_childrenLoaded)
                {
                    return new[] { _tmpChildren };
                }

                return Childs;
            }
        }

        protected sealed override async void OnExpanded(bool expand)
        {
            if (_childrenIsLoading)
                return;

            // Collapsing, or expanding after a successful load, does nothing.
            var childrenCanLoad = _useLasyLoading && !_childrenLoaded;
            if (childrenCanLoad && expand)
            {
                _childrenIsLoading = true;
                try
                {
                    // After a failed attempt, the loading placeholder is put back before retrying.
                    if (_tmpChildren is ErrorCollectionViewModel)
                    {
                        _tmpChildren = new LoadingCollectionViewModel();
                        NotifyOfPropertyChange(() => Children);
                    }

                    var childs = await LoadChildren();
                    // Set before Childs, so the Children change raised by the Childs setter
                    // already returns the loaded list.
                    _childrenLoaded = true;

                    _tmpChildren = null;
                    Childs = childs;
                }
                catch (Exception)
                {
                    // Any exception shows the error placeholder, including NotImplementedException
                    // from the default LoadChildren when a lazy subclass does not override it; the
                    // next expansion retries.
                    _tmpChildren = new ErrorCollectionViewModel();
                    NotifyOfPropertyChange(() => Children);
                }
                finally
                {
                    _childrenIsLoading = false;
                }
            }
        }

        protected virtual Task<ObservableCollection<TChild>> LoadChildren()
        {
            throw new NotImplementedException(nameof(LoadChildren));
        }

        public bool RemoveChild(TChild child)
        {
            return Childs.Remove(child);
        }
    }
}
