/*
 * Keeps two controllers' values a bounded distance apart, with the right value at least a minimum
 * and at most a maximum above the left. The constructor installs coerce callbacks on both
 * controllers, so a value proposed for one is checked against the other and is either clamped or,
 * when pushing, passed on by moving the other controller. Each limit comes either from a view-port
 * distance or from a screen distance converted through the left controller's transformations. Each
 * is cached in a nullable effective field that is recomputed and announced through property-change
 * notification. Locking replaces both limits with the current gap and forces pushing, so the pair
 * then moves together.
 */
using System;
using Brasazo.PortableGeometry.Extensions;
using Brasazo.SharedCommons.Miscellanea;
using Caliburn.Micro;

namespace FiberizerWeb.AbstractUi.Markers
{
    /// <summary>
    /// Holds the same options Bond exposes, as plain auto-properties with no change notification or
    /// validation.
    /// </summary>
    public sealed class BondStyle
    {
        public double MinDistance { get; set; }
        public double MinDistanceOnScreen { get; set; }
        public double MaxDistance { get; set; }
        public double MaxDistanceOnScreen { get; set; }
        public bool IsPushing { get; set; }
        public bool IsLocked { get; set; }
        public bool IsEnabled { get; set; }
    }

    public sealed class Bond : PropertyChangedBase
    {
        /// <summary>
        /// NaN marks a distance as unset. At most one of _minDistance and _minDistanceOnScreen may
        /// be non-NaN, or computing the effective minimum throws.
        /// </summary>
        private double _minDistance = double.NaN;
        private double _minDistanceOnScreen = double.NaN;
        /// <summary>
        /// Cached effective minimum. Null means it has not been computed yet, so the first coerce
        /// always stores and announces a value.
        /// </summary>
        private double? _effectiveMinDistance;
        private double _maxDistance = double.NaN;
        private double _maxDistanceOnScreen = double.NaN;
        private double? _effectiveMaxDistance;
        private bool _isPushing;
        private bool? _effectiveIsPushing;
        private bool _isLocked;
        /// <summary>
        /// Gap of right minus left captured by SetCurrentLockDistance. While locked it serves as
        /// both the minimum and the maximum.
        /// </summary>
        private double _lockDistance;
        /// <summary>
        /// Reentrancy guards, set while the bond itself writes the named controller's value. That
        /// controller's coerce callback then passes the value through instead of clamping it
        /// against the side being moved.
        /// </summary>
        private readonly Flag _chaningLeft = new Flag();
        private readonly Flag _chaningRight = new Flag();

        public bool IsLoaded { get; set; }
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Recomputes the effective minimum. Only when it differs from the cached value does it
        /// store it, raise EffectiveMinDistance and possibly re-enforce the bond via Touch.
        /// </summary>
        private void CoerceEffectiveMinDistance()
        {
            var newVal = GetEffectiveMinDistance();
            if (newVal == _effectiveMinDistance) return;
            _effectiveMinDistance = newVal;
            NotifyOfPropertyChange(() => EffectiveMinDistance);
            OnEffectiveMinDistanceChanged();
        }

        /// <summary>
        /// A lock takes precedence over everything. Otherwise both NaN gives 0, and a screen
        /// distance is converted to a view-port width through the left controller's
        /// transformations. With no transformations the result is 0 even when MinDistance is set.
        /// Setting both throws, and that exception surfaces from any setter or coerce that
        /// recomputes.
        /// </summary>
        private double? GetEffectiveMinDistance()
        {
            if (IsLocked) return _lockDistance;
            var minDistanceOnScreenIsNaN = double.IsNaN(MinDistanceOnScreen);
            var minDistanceIsNaN = double.IsNaN(MinDistance);
            if (!minDistanceOnScreenIsNaN && !minDistanceIsNaN) throw new InvalidOperationException("Don't set both MinDistanceOnScreen and MinDistance");
            if (minDistanceIsNaN && minDistanceOnScreenIsNaN) return 0.0;
            if (LeftController.Transformations == null) return 0.0;
            return minDistanceIsNaN
                       ? LeftController.Transformations.ScreenToViewPort.TransformWidth(MinDistanceOnScreen)
                       : MinDistance; 
        }

        /// <summary>
        /// Touch runs only once the bond is loaded and enabled, so configuring limits beforehand
        /// moves nothing.
        /// </summary>
        private void OnEffectiveMinDistanceChanged()
        {
            if (IsLoaded && IsEnabled) Touch();
        }

        public double EffectiveMinDistance
        {
            get
            {
                // Computed lazily on first read without raising a notification; later changes go
                // through CoerceEffectiveMinDistance.
                if (_effectiveMinDistance == null)
                    _effectiveMinDistance = GetEffectiveMinDistance();
                return _effectiveMinDistance.Value;
            }
        }

        public double MinDistance
        {
            get { return _minDistance; }
            set
            {
                if (_minDistance == value)
                    return;
                _minDistance = value;
                NotifyOfPropertyChange(() => MinDistance);
                CoerceEffectiveMinDistance();
            }
        }

        public double MinDistanceOnScreen
        {
            get { return _minDistanceOnScreen; }
            set
            {
                if (_minDistanceOnScreen == value)
                    return;
                _minDistanceOnScreen = value;
                NotifyOfPropertyChange(() => MinDistanceOnScreen);
                CoerceEffectiveMinDistance();
            }
        }

        private void CoerceEffectiveMaxDistance()
        {
            var newVal = GetEffectiveMaxDistance();
            if (newVal == _effectiveMaxDistance) return;
            _effectiveMaxDistance = newVal;
            NotifyOfPropertyChange(() => EffectiveMaxDistance);
            OnEffectiveMaxDistanceChanged();
        }

        /// <summary>
        /// Uses the same precedence as the minimum, but unset defaults to 1.0. Without
        /// transformations an explicit MaxDistance is still returned, while a screen distance falls
        /// back to 1.0.
        /// </summary>
        private double? GetEffectiveMaxDistance()
        {
            if (IsLocked) return _lockDistance;

            var maxDistanceOnScreenIsNaN = double.IsNaN(MaxDistanceOnScreen);
            var maxDistanceIsNaN = double.IsNaN(MaxDistance);
            if (!maxDistanceOnScreenIsNaN && !maxDistanceIsNaN) throw new InvalidOperationException("Don't set both MaxDistanceOnScreen and MaxDistance");

            if (maxDistanceIsNaN && maxDistanceOnScreenIsNaN) return 1.0;
            if (LeftController.Transformations == null) return maxDistanceIsNaN ? 1.0 : MaxDistance;
            return maxDistanceIsNaN
                       ? LeftController.Transformations.ScreenToViewPort.TransformWidth(MaxDistanceOnScreen)
                       : MaxDistance;
        }

        private void OnEffectiveMaxDistanceChanged()
        {
            if (IsLoaded && IsEnabled) Touch();
        }

        public double EffectiveMaxDistance
        {
            get
            {
                if (_effectiveMaxDistance == null)
                    _effectiveMaxDistance = GetEffectiveMaxDistance();
                return _effectiveMaxDistance.Value;
            }
        }

        public double MaxDistance
        {
            get { return _maxDistance; }
            set
            {
                if (_maxDistance == value)
                    return;
                _maxDistance = value;
                NotifyOfPropertyChange(() => MaxDistance);
                CoerceEffectiveMaxDistance();
            }
        }

        public double MaxDistanceOnScreen
        {
            get { return _maxDistanceOnScreen; }
            set
            {
                if (_maxDistanceOnScreen == value)
                    return;
                _maxDistanceOnScreen = value;
                NotifyOfPropertyChange(() => MaxDistanceOnScreen);
                CoerceEffectiveMaxDistance();
            }
        }

        public bool IsPushing
        {
            get { return _isPushing; }
            set
            {
                if (_isPushing == value)
                    return;
                _isPushing = value;
                NotifyOfPropertyChange(() => IsPushing);
                CoerceEffectiveIsPushing();
            }
        }

        private void CoerceEffectiveIsPushing()
        {
            var newVal = GetEffectiveIsPushing();
            if (newVal == _effectiveIsPushing)
                return;
            _effectiveIsPushing = newVal;
            NotifyOfPropertyChange(() => EffectiveIsPushing);
            OnEffectiveIsPushingChanged();
        }

        /// <summary>
        /// Locking forces pushing, so a locked pair drags each other along instead of refusing to
        /// move.
        /// </summary>
        private bool GetEffectiveIsPushing()
        {
            return IsLocked || IsPushing;
        }

        private void OnEffectiveIsPushingChanged()
        {
            if (IsLoaded && IsEnabled) Touch();
        }

        public bool EffectiveIsPushing
        {
            get
            {
                if (_effectiveIsPushing == null)
                    _effectiveIsPushing = GetEffectiveIsPushing();
                return _effectiveIsPushing.Value;
            }
        }

        /// <summary>
        /// Captures right minus left (left 2 and right 5 give 3) and recomputes all three effective
        /// values. It runs whenever IsLocked changes in either direction, but the captured gap only
        /// takes effect while locked.
        /// </summary>
        public void SetCurrentLockDistance()
        {
            if (LeftController == null || RightController == null)
                return;
            _lockDistance = RightController.Value - LeftController.Value;
            CoerceEffectiveMinDistance();
            CoerceEffectiveMaxDistance();
            CoerceEffectiveIsPushing();
        }

        private void OnIsLockedChanged()
        {
            SetCurrentLockDistance();
        }

        public bool IsLocked
        {
            get { return _isLocked; }
            set
            {
                if (_isLocked == value)
                    return;
                _isLocked = value;
                NotifyOfPropertyChange(() => IsLocked);
                OnIsLockedChanged();
            }
        }

        public Controller LeftController { get; set; }
        public Controller RightController { get; set; }

        /// <summary>
        /// Both controllers are required. The bond takes the left controller's right-side coerce
        /// hook and the right controller's left-side hook, replacing whatever was assigned there.
        /// </summary>
        public Bond(Controller leftController, Controller rightController)
        {
            if (leftController == null) throw new ArgumentNullException("leftController");
            if (rightController == null) throw new ArgumentNullException("rightController");
            LeftController = leftController;
            RightController = rightController;
            LeftController.CoerceRightBond = OnLeftControllerCoerce;
            RightController.CoerceLeftBond = OnRightControllerCoerce;
        }

        /// <summary>
        /// Clamps a proposed left value. With value 5, min 2 and right 6, left plus min is 7 and
        /// passes right: pushing sets the right controller to 7 and returns 7 - 2 = 5 if it takes
        /// 7, otherwise 6 - 2 = 4 is returned. With value 1, max 3 and right 6, diff is -2: pushing
        /// moves right to 4 and returns 1, otherwise 3 is returned.
        /// </summary>
        private double OnLeftControllerCoerce(double value)
        {
            // Skipped while this bond moves the left controller from the right-side callback,
            // which would otherwise clamp against the old right value.
            if (_chaningLeft) return value;
            if (!IsEnabled) return value;
            // Refreshes both limits first, since screen-based distances depend on the current
            // transformations.
            Update();
            var left = value + EffectiveMinDistance;
            var right = RightController.Value;
            if (left > right)
            {
                if (EffectiveIsPushing)
                    using (_chaningRight.Set())
                        RightController.Value = left;
                // Reads the right controller back instead of using left, because it may have
                // clamped or refused the pushed value.
                return RightController.Value - EffectiveMinDistance;
            }
            var diff = value + EffectiveMaxDistance - right;
            if (diff < 0)
            {
                if (EffectiveIsPushing)
                    using (_chaningRight.Set())
                        RightController.Value = value + EffectiveMaxDistance;
                return RightController.Value - EffectiveMaxDistance;
            }
            return value;
        }

        /// <summary>
        /// Mirrors OnLeftControllerCoerce for a proposed right value. Below left plus minimum, or
        /// beyond left plus maximum, it either pushes the left controller or returns the nearest
        /// value the current left allows.
        /// </summary>
        private double OnRightControllerCoerce(double value)
        {
            if (_chaningRight) return value;
            if (!IsEnabled) return value;
            Update();
            var left = LeftController.Value;
            var right = value - EffectiveMinDistance;
            if (right < left)
            {
                if (EffectiveIsPushing)
                    using (_chaningLeft.Set())
                        LeftController.Value = right;
                return LeftController.Value + EffectiveMinDistance;
            }
            var diff = value - EffectiveMaxDistance - left;
            if (diff > 0)
            {
                if (EffectiveIsPushing)
                    using (_chaningLeft.Set())
                        LeftController.Value = value - EffectiveMaxDistance;
                return LeftController.Value + EffectiveMaxDistance;
            }
            return value;
        }

        /// <summary>
        /// Enforces only the minimum gap by moving the right controller up; a gap larger than the
        /// maximum is left as is.
        /// </summary>
        public void Touch()
        {
            Update();
            if (LeftController.Value + EffectiveMinDistance <= RightController.Value)
                return;
            RightController.Value = LeftController.Value + EffectiveMinDistance;
        }

        /// <summary>
        /// Pushing is not refreshed here; it changes only through IsPushing and
        /// SetCurrentLockDistance.
        /// </summary>
        private void Update()
        {
            CoerceEffectiveMinDistance();
            CoerceEffectiveMaxDistance();
        }
    }
}
