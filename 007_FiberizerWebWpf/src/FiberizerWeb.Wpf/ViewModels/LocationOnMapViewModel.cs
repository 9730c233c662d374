/*
 * Holds the map view model for one location: its geographic point, its name, and whether it shows
 * an alert. ShowAlert can mirror an IAlerted source, which SetAlertedLocation attaches by
 * observing that source's ShowAlert property. Each setter raises change notification only when the
 * value actually changes.
 */
using System.Linq.Expressions;
using System.Windows;
using Caliburn.Micro;
using FiberizerWeb.AbstractUi.Utils;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;

namespace FiberizerWeb.ViewModels
{
    using Utils = FiberizerWeb.AbstractUi.Utils.Utils;

    public class LocationOnMapViewModel : PropertyChangedBase
    {
        private Point _geoPoint = Utils.GeoMapDefaultCenter;
        private string _name = string.Empty;

        private CompositionObserver<IAlerted> _alertedTracker;
        private bool _showAlert;

        /// <summary>
        /// Disposes the tracker for any earlier source first, so only the latest source drives
        /// ShowAlert. It copies the current value straight away, because the handler fires only on
        /// later changes. Passing null just detaches, and ShowAlert keeps its last value. It
        /// returns this so calls can be chained.
        /// </summary>
        public LocationOnMapViewModel SetAlertedLocation(IAlerted alerted)
        {
            _alertedTracker?.Dispose();

            if (alerted != null)
            {
                _alertedTracker = CompositionObserver.TrackProp(alerted)
                    .RegisterHandler(x => x.ShowAlert, x =>
                    {
                        ShowAlert = alerted.ShowAlert;
                    });
                ShowAlert = alerted.ShowAlert;
            }

            return this;
        }

        public Point GeoPoint
        {
            get { return _geoPoint; }
            set
            {
                if (_geoPoint == value)
                {
                    return;
                }
                _geoPoint = value;
                NotifyOfPropertyChange(() => GeoPoint);
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name == value)
                {
                    return;
                }
                _name = value;
                NotifyOfPropertyChange(() => Name);
            }
        }

        public bool ShowAlert
        {
            get { return _showAlert; }
            set
            {
                if (value.Equals(_showAlert))
                {
                    return;
                }
                _showAlert = value;
                NotifyOfPropertyChange(() => ShowAlert);
            }
        }
    }
}
