/*
 * Provides the shared base for elements placed on a scheme: a position and size that notify on
 * change, and a link to the owning scheme. The constructor adds the element to the scheme's
 * element collection and attaches to the scheme, its toolbox and that collection. Remove undoes
 * both steps. Derived classes react through the two virtual hooks, which do nothing by default.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel.DataAnnotations;
using Caliburn.Micro;
using FiberizerWeb.AbstractUi.Document;
using SchemeEditor.Infrastucture;
using JetBrains.Annotations;

namespace SchemeEditor.ViewModels
{
    public abstract class SchemeElementViewModel : SchemeViewModel.SchemeElementsAccessor
    {
        protected PropertyChangedSubscriber<SchemeViewModel> SchemeSubscriber { get; }

        protected PropertyChangedSubscriber<ToolboxViewModel> ToolboxSubscriber { get; }

        private double _top;
        public double Top
        {
            get { return _top; }
            set
            {
                // double.Equals treats NaN as equal to NaN, so assigning NaN a second time raises
                // no notification, unlike the == operator.
                if (_top.Equals(value))
                {
                    return;
                }
                _top = value;
                NotifyOfPropertyChange(() => Top);
            }
        }

        private double _left;
        public double Left
        {
            get { return _left; }
            set
            {
                if (_left.Equals(value))
                {
                    return;
                }
                _left = value;
                NotifyOfPropertyChange(() => Left);
            }
        }

        private double _width;
        public double Width
        {
            get { return _width; }
            set
            {
                if (_width.Equals(value))
                {
                    return;
                }
                _width = value;
                NotifyOfPropertyChange(() => Width);
            }
        }

        private double _height;
        public double Height
        {
            get { return _height; }
            set
            {
                if (_height.Equals(value))
                {
                    return;
                }
                _height = value;
                NotifyOfPropertyChange(() => Height);
            }
        }

        public SchemeViewModel SchemeViewModel { get; private set; }

        /// <summary>
        /// Unsubscribing must come first, because UnsubscribeFromScheme reads SchemeViewModel,
        /// which is set to null at the end.
        /// </summary>
        public virtual void Remove()
        {
            UnsubscribeFromScheme();
            SchemeElements.Remove(this);
            SchemeViewModel = null;
        }

        /// <summary>
        /// The base constructor receives scheme before the null check runs, so a null scheme
        /// reaches the base class first.
        /// </summary>
        protected SchemeElementViewModel([NotNull] SchemeViewModel scheme) : base(scheme)
        {
            if (scheme == null)
            {
                throw new ArgumentNullException();
            }

            SchemeViewModel = scheme;

            SchemeElements.Add(this);

            SchemeSubscriber = new PropertyChangedSubscriber<SchemeViewModel>();
            ToolboxSubscriber = new PropertyChangedSubscriber<ToolboxViewModel>();
            SubscribeToScheme();
            
            {
                // Adds the element to SchemeElements only when SchemeViewModel.Elements does not
                // already contain it.
                if (!SchemeViewModel.Elements.Contains(this))
                {
                    SchemeElements.Add(this);
                }
            }
        }

        /// <summary>
        /// Called for every change of the shared element collection, including additions and
        /// removals of other elements.
        /// </summary>
        protected virtual void OnSchemeElementsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
        }

        protected virtual void OnSchemeTopologyChanged(object sender, EventArgs args)
        {
        }

        /// <summary>
        /// Attaches the same four handlers that UnsubscribeFromScheme detaches; any new
        /// subscription needs a matching removal there, or Remove will not release it.
        /// </summary>
        private void SubscribeToScheme()
        {
            SchemeViewModel.TopologyChanged += OnSchemeTopologyChanged;
            SchemeSubscriber.Subscribe(SchemeViewModel);
            ToolboxSubscriber.Subscribe(SchemeViewModel.Toolbox);
            SchemeElements.CollectionChanged += OnSchemeElementsCollectionChanged;
        }

        private void UnsubscribeFromScheme()
        {
            SchemeViewModel.TopologyChanged -= OnSchemeTopologyChanged;
            SchemeSubscriber.Unsubscribe(SchemeViewModel);
            ToolboxSubscriber.Unsubscribe(SchemeViewModel.Toolbox);
            SchemeElements.CollectionChanged -= OnSchemeElementsCollectionChanged;
        }
    }
}
