namespace FiberizerWeb.AbstractUi.Markers
{
    using Caliburn.Micro;
    using Brasazo.SharedCommons.Miscellanea;
    using System;
    using System.Diagnostics;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    ///   Object to attach markers to.
    /// </summary>
    /// <remarks>
    ///   Inherits <see cref="PropertyChangedBase"/> to let <see cref="MarkerBase.X"/> or <see cref="MarkerBase.Y"/> change its <see cref="Value"/> property by coercing.
    /// </remarks>
    [DebuggerDisplay("{Name}")]
    public sealed class Controller : PropertyChangedBase
    {
        /// <summary>
        ///   Cached current value.
        /// </summary>
        private double _value;

        /// <summary>
        ///   This flag is set when markers are being updated or dragged by a user.
        /// </summary>
        public readonly Flag SeaseUpdating = new Flag();

        /// <summary>
        ///   Initializes a new instance of the <see cref="Markers.Controller" /> class.
        /// </summary>
        public Controller(string name)
        {
            Name = name;
            Markers = new List<MarkerBase>();
        }

        /// <summary>
        ///   Gets or sets the <see cref="Name" />.
        /// </summary>
        /// <value>
        ///   The name.
        /// </value>
        public string Name { get; set; }

        public List<MarkerBase> Markers { get; private set; }
        
        /// <summary>
        ///   Gets or sets the value that returns controlling thumb to the left.
        /// </summary>
        /// <value>
        ///   The function which limits <see cref="Value"/> from the left.
        /// </value>
        public Func<double, double> CoerceLeftBond { get; set; }
        
        /// <summary>
        ///   Gets or sets the value that returns controlling thumb to the right.
        /// </summary>
        /// <value>
        ///   The function which limits <see cref="Value"/> from the right.
        /// </value>
        public Func<double, double> CoerceRightBond { get; set; }
        
        /// <summary>
        ///   Gets or sets the <see cref="Value" />.
        /// </summary>
        /// <value>
        ///   The value.
        /// </value>
        public double Value
        {
            get
            {
                return _value;
            }

            set
            {
                value = Coerce(value);
                if (_value == value)
                {
                    return;
                }

                _value = value;
                NotifyOfPropertyChange(() => Value);
            }
        }

        /// <summary>
        ///   Just fire the notification that property has changed.
        /// </summary>
        public void NotifyValue()
        {
            NotifyOfPropertyChange(() => Value);
        }
        
        /// <summary>
        ///   The bonds to return thumb back.
        /// </summary>
        private double Coerce(double baseValue)
        {
            bool moveForward = baseValue >= Value;
            double value = Math.Min(1, Math.Max(0, baseValue));
            Func<double, double> closedBond = moveForward ? CoerceRightBond : CoerceLeftBond;
            Func<double, double> mostClosedBond = moveForward ? CoerceLeftBond : CoerceRightBond;

            if (closedBond != null)
            {
                value = closedBond(value);
            }

            if (mostClosedBond != null)
            {
                value = mostClosedBond(value);
            }

            return value;
        }

        public Utils.ViewPortAndRenderSize Transformations
        {
            get
            {
                if (Markers.Count == 0) return null;
                return Markers[0].ViewPortAndRenderSize;
            }
        }

        public static implicit operator double(Controller controller)
        {
            return controller.Value;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
