/*
 * Lays out the scheme tree held by a SchemeViewModel by giving Left, Top, Width and Height to each
 * equipment and connection reachable from the root, then sizes the scheme to the outermost
 * element. Layout reruns on the scheme's TopologyChanged event, when its IsReadOnly changes, or
 * when one of the three size settings changes. Each run first builds a fiber width scaler from all
 * fiber lengths. It then computes subtree heights bottom-up, places elements left to right and top
 * to bottom, and finally shrinks single-branch equipment back to the minimum height around its
 * center.
 */
namespace SchemeEditor.Infrastucture
{
    using System;
    using System.Linq;
    using Caliburn.Micro;
    using SchemeEditor.ViewModels;

    public class SchemeRenderer : PropertyChangedBase
    {
        private readonly SchemeViewModel _schemeViewModel;
        /// <summary>
        /// Rebuilt at the start of each Render from the current fiber lengths, so it is ready
        /// before any fiber is placed.
        /// </summary>
        private FiberWidthLogarithmicScaler _fiberWidthLogarithmicScaler;
        private double _equipmentWidth = 130;
        private double _equipmentMinHeight = 100;
        private double _connectionWidth = 30;
        /// <summary>
        /// Watches the scheme's IsReadOnly so that toggling it lays the scheme out again, since
        /// open connections collapse to zero size in read-only mode.
        /// </summary>
        private readonly PropertyChangedSubscriber<SchemeViewModel> _schemeSubscriber = new PropertyChangedSubscriber<SchemeViewModel>();

        public SchemeRenderer(SchemeViewModel schemeViewModel)
        {
            if (schemeViewModel == null)
            {
                throw new ArgumentNullException();
            }

            _schemeViewModel = schemeViewModel;
            _schemeViewModel.TopologyChanged += OnSchemeTopologyChanged;
            _schemeSubscriber.AddSubscription(s => s.IsReadOnly, s => Render());
            _schemeSubscriber.Subscribe(_schemeViewModel);
        }

        public double EquipmentWidth
        {
            get { return _equipmentWidth; }
            // The three size setters share a pattern: an unchanged value is ignored; otherwise the
            // scheme is marked dirty, bindings are notified and the whole layout is redone.
            set
            {
                if (_equipmentWidth.Equals(value))
                {
                    return;
                }

                _equipmentWidth = value;
                _schemeViewModel.IsDirty = true;
                NotifyOfPropertyChange(() => EquipmentWidth);
                Render();
            }
        }

        public double EquipmentMinHeight
        {
            get { return _equipmentMinHeight; }
            set
            {
                if (_equipmentMinHeight.Equals(value))
                {
                    return;
                }

                _equipmentMinHeight = value;
                _schemeViewModel.IsDirty = true;
                NotifyOfPropertyChange(() => EquipmentMinHeight);
                Render();
            }
        }

        public double ConnectionWidth
        {
            get { return _connectionWidth; }
            set
            {
                if (_connectionWidth.Equals(value))
                {
                    return;
                }

                _connectionWidth = value;
                _schemeViewModel.IsDirty = true;
                NotifyOfPropertyChange(() => ConnectionWidth);
                Render();
            }
        }

        /// <summary>
        /// In read-only mode open connections take no horizontal space; otherwise they are as wide
        /// as a normal connection.
        /// </summary>
        public double OpenConnectionWidth
        {
            get { return !_schemeViewModel.IsReadOnly ? ConnectionWidth : 0; }
        }

        /// <summary>
        /// Same rule vertically: open connections take no height in read-only mode, otherwise one
        /// minimum equipment height.
        /// </summary>
        public double OpenConnectionHeight
        {
            get { return !_schemeViewModel.IsReadOnly ? EquipmentMinHeight : 0; }
        }

        /// <summary>
        /// Recomputes the whole layout, and is skipped while the scheme sets
        /// SkipTopologyChangedEvent, which also covers calls from the size setters. With no root
        /// equipment only the scheme size is reset.
        /// </summary>
        public void Render()
        {
            if (_schemeViewModel.SkipTopologyChangedEvent)
            {
                return;
            }

            // Has to come first because fiber placement reads the scaler.
            PrepareFiberScaling();

            if (_schemeViewModel.RootEquipment != null)
            {
                RenderElements(_schemeViewModel.RootEquipment);
            }

            UpdateSchemeSize();
        }

        private void PrepareFiberScaling()
        {
            _fiberWidthLogarithmicScaler = new FiberWidthLogarithmicScaler(
                _schemeViewModel.Elements.OfType<FiberViewModel>().Select(x => x.Length));
        }

        private void OnSchemeTopologyChanged(object sender, EventArgs eventArgs)
        {
            Render();
        }

        /// <summary>
        /// Three passes over the tree: subtree heights, positions, then height trimming. If the
        /// root has an incoming connection, layout starts from that connection so it sits at the
        /// left edge and the root follows it.
        /// </summary>
        private void RenderElements(EquipmentViewModel root)
        {
            if (root == null)
            {
                throw new ArgumentNullException();
            }

            CalculateMaxHeights(root);

            if (root.IncomingConnection != null)
            {
                RenderElementsWithMaxHeight(root.IncomingConnection, 0, 0);
            }
            else
            {
                RenderElementsWithMaxHeight(root, 0, 0);
            }

            UpdateElementsHeight(root);
        }

        /// <summary>
        /// Places a connection at (left, top) and continues with its destination directly to its
        /// right at the same top.
        /// </summary>
        private void RenderElementsWithMaxHeight(ConnectionViewModel rootConnection, double left, double top)
        {
            rootConnection.Left = left;
            rootConnection.Top = top;

            // In read-only mode an open connection collapses to zero width and height.
            if (rootConnection.IsOpen && _schemeViewModel.IsReadOnly)
            {
                rootConnection.Width = rootConnection.Height = 0;
            }
            else
            {
                rootConnection.Width = rootConnection.IsOpen ? OpenConnectionWidth : ConnectionWidth;
                // A connected connection takes its destination's height, already set by
                // CalculateMaxHeights; an unconnected one uses the open height.
                rootConnection.Height = rootConnection.Destination != null
                    ? rootConnection.Destination.Height
                    : OpenConnectionHeight;
            }

            if (rootConnection.Destination != null)
            {
                RenderElementsWithMaxHeight(rootConnection.Destination, left + rootConnection.Width, top);
            }
        }

        /// <summary>
        /// Places equipment and stacks its outgoing connections to its right, each starting where
        /// the previous one ended. Example: at top 0 with connections of heights 100 and 200, they
        /// start at tops 0 and 100.
        /// </summary>
        private void RenderElementsWithMaxHeight(EquipmentViewModel root, double left, double top)
        {
            root.Left = left;
            root.Top = top;
            root.Width = EquipmentWidth;

            var fiber = root as FiberViewModel;
            if (fiber != null)
            {
                var length = fiber.Length;
                // When the scaler says so, a fiber's base width is multiplied by a
                // length-dependent factor, e.g. 1.5 turns 130 into 195. Because root.Width is read
                // below, everything downstream shifts right by the added width.
                if (_fiberWidthLogarithmicScaler.ShouldScale(length))
                {
                    fiber.Width *= _fiberWidthLogarithmicScaler.GetScaleFactorFor(length);
                }
            }

            var connectionTop = top;
            foreach (var connection in root.OutgoingConnections)
            {
                RenderElementsWithMaxHeight(connection, left + root.Width, connectionTop);
                connectionTop += connection.Height;
            }
        }

        /// <summary>
        /// After positions are fixed, equipment with exactly one outgoing connection is shrunk to
        /// EquipmentMinHeight together with its incoming connection; equipment with several
        /// branches keeps its summed height. Recurses through OutgoingEquipments.
        /// </summary>
        private void UpdateElementsHeight(EquipmentViewModel root)
        {
            if (root.OutgoingConnections.Count() == 1)
            {
                SetEquipmentHeight(root, EquipmentMinHeight);
            }

            foreach (var equipment in root.OutgoingEquipments)
            {
                UpdateElementsHeight(equipment);
            }
        }

        private void SetEquipmentHeight(EquipmentViewModel equipment, double newHeight)
        {
            SetElementHeight(equipment, newHeight);

            if (equipment.IncomingConnection != null)
            {
                SetElementHeight(equipment.IncomingConnection, newHeight);
            }
        }

        /// <summary>
        /// Resizes around the element's vertical center so it stays aligned with its neighbours.
        /// Example: Top 0 and Height 300 resized to 100 gives center 150 and Top 100. Unchanged
        /// heights and open connections in read-only mode are left alone.
        /// </summary>
        private void SetElementHeight(SchemeElementViewModel element, double newHeight)
        {
            if (element.Height.Equals(newHeight))
            {
                return;
            }

            var connection = element as ConnectionViewModel;
            if (connection != null && connection.IsOpen && _schemeViewModel.IsReadOnly)
            {
                return;
            }

            var center = element.Top + element.Height / 2;
            element.Height = newHeight;
            element.Top = center - newHeight / 2;
        }

        /// <summary>
        /// An equipment's height is the sum of its branches: a connected branch counts its
        /// destination's subtree height, an open one counts OpenConnectionHeight, and the total is
        /// floored at EquipmentMinHeight. Example with minimum 100: two open branches give 200 in
        /// edit mode, but 0 raised to 100 in read-only mode.
        /// </summary>
        private double CalculateMaxHeights(EquipmentViewModel equipment)
        {
            var height = equipment.OutgoingConnections.ToList()
                .Sum(c => c.Destination != null ? CalculateMaxHeights(c.Destination) : OpenConnectionHeight);

            height = Math.Max(height, EquipmentMinHeight);
            equipment.Height = height;

            return height;
        }

        /// <summary>
        /// The scheme extent is the farthest bottom and right edge over all elements; without a
        /// root it is one minimal cell.
        /// </summary>
        private void UpdateSchemeSize()
        {
            if (_schemeViewModel.RootEquipment != null)
            {
                _schemeViewModel.SchemeHeight = _schemeViewModel.Elements.Max(e => e.Top + e.Height);
                _schemeViewModel.SchemeWidth = _schemeViewModel.Elements.Max(e => e.Left + e.Width);
                return;
            }

            _schemeViewModel.SchemeHeight = EquipmentMinHeight;
            _schemeViewModel.SchemeWidth = ConnectionWidth;
        }
    }
}
