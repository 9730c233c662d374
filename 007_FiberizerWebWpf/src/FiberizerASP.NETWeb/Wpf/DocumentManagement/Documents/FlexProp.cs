/*
 * Provides editable properties whose edits mark their owning view model dirty. FlexProp holds free
 * text. FlexPropLength keeps a length in kilometres in LengthKm while showing Value in the
 * distance unit chosen in LorvarelSettings, and follows changes to that setting through a property
 * observer subscription. Edits to Value are converted back to kilometres, while unit changes
 * recompute only the displayed value from LengthKm, so switching units neither alters the stored
 * length nor marks the model dirty.
 */
namespace FiberizerWeb.DocumentManagement.Documents
{
    using System;
    using System.Linq.Expressions;

    using AbstractUi.Document;

    using Caliburn.Micro;

    using FiberizerWeb.Infrastructure;
    using FiberizerWeb.Shared.MarkupExt;

    using Brasazo.SharedCommons.Mvvm.PropertyObserver;
    using PropertyObserver = Brasazo.SharedCommons.Mvvm.PropertyObserver;

    using Languages;

    using Brasazo.SorExaminer.DomainModel.Sor;

    public class FlexProp : PropertyChangedBase, IFlexProp
    {
        private readonly EditingViewModel _vm;
        private string _description;
        private string _value;

        public string Description
        {
            get { return _description; }
            set
            {
                if (value == _description) return;
                _description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                if (Equals(value, _value)) return;
                _value = value;
                NotifyOfPropertyChange(() => Value);
                _vm.IsDirty = true;
            }
        }

        public FlexProp(EditingViewModel vm, string value)
        {
            _vm = vm;
            // Writes the field, not Value, so building the property does not mark the view model
            // dirty.
            _value = value;
        }
    }

    public class FlexPropLength : PropertyChangedBase, IFlexProp
    {
        private readonly OpticalTesterViewModel _vm;
        private UnitOfDistance _distanceUnit;
        private readonly IDisposable _subscription;

        private string _description;
        private double? _value;
        public double? LengthKm { get; private set; }

        public string Description
        {
            get { return _description; }
            set
            {
                if (value == _description) return;
                _description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }

        public double? Value
        {
            get { return _value; }
            set
            {
                if (Equals(value, _value)) return;
                // Negative lengths throw; a null value compares false here and is accepted,
                // clearing the length.
                if (value < 0) throw new Exception(Strings.IDS_cant_be_less_than + " 0");
                _value = value;
                // LengthKm is refreshed before the notification so listeners of Value already see
                // the matching kilometre length.
                RefreshLengthKm(_value);
                NotifyOfPropertyChange(() => Value);
                _vm.IsDirty = true;
            }
        }

        public FlexPropLength(OpticalTesterViewModel vm, double? value)
        {
            _vm = vm;

            // The constructor value is taken as kilometres; ApplyDistanceUnit then derives the
            // displayed Value from it.
            LengthKm = value;

            var settings = IoC.Get<LorvarelSettings>();
            ApplyDistanceUnit(settings.DistanceUnit);

            // The returned handle is kept in _subscription; each later DistanceUnit change reruns
            // ApplyDistanceUnit.
            _subscription = PropertyObserver
                .CompositionObserver
                .TrackProp(settings)
                .RegisterHandler(s => s.DistanceUnit, s =>
                {
                    ApplyDistanceUnit(s.DistanceUnit);
                });
        }

        private void ApplyDistanceUnit(UnitOfDistance distanceUnit)
        {
            _distanceUnit = distanceUnit;
            var curDistanceUnit = DistanceUnitSettings.GetText(distanceUnit, DistanceUnitSettings.DistanceUnitMode.Distance);
            var coeff = DistanceUnitSettings.GetFromKmCoeff(distanceUnit, DistanceUnitSettings.DistanceUnitMode.Distance);
            var accuracy = DistanceUnitSettings.GetAccuracy(distanceUnit, DistanceUnitSettings.DistanceUnitMode.Distance);

            Description = Strings.IDS_Length + ", " + curDistanceUnit;
            // Sets the field rather than Value, so there is no dirty flag and no LengthKm round
            // trip. With a coefficient of 2 and accuracy 1, LengthKm 1.26 shows as 2.5.
            _value = LengthKm == null ? (double?)null : Math.Round((double)LengthKm * coeff, accuracy);
            NotifyOfPropertyChange(() => Value);
        }

        private void RefreshLengthKm(double? value)
        {
            // Kilometres are stored as entered; other units are divided by the same from-km
            // coefficient used for display, so with a coefficient of 2 an entered 2.5 becomes 1.25
            // km.
            if (_distanceUnit == UnitOfDistance.Kilometer)
            {
                LengthKm = value;
            }
            else
            {
                var coeff = DistanceUnitSettings.GetFromKmCoeff(_distanceUnit, DistanceUnitSettings.DistanceUnitMode.Distance);
                LengthKm = value == null
                    ? (double?)null
                    : (value / coeff);
            }
        }
    }
}
