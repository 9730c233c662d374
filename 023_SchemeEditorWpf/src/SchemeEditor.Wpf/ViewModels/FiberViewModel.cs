/*
 * Models one fiber element of a scheme for the editor: its length and its per-wavelength parameter
 * sets, each a FiberWavelengthParametersViewModel. Length is edited as text through
 * LengthViewModel. A handler registered in Initialize parses valid text, rounds it and writes it
 * to Length, so Initialize must run after the starting length is set, as CreateDefault does.
 * Choosing a SelectedType rebuilds the wavelength parameters, either copying them from a matching
 * standard fiber or refilling them from the wavelengths the rest of the scheme defines. Remove
 * also disposes the length subscription.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Caliburn.Micro;
using SchemeEditor.Infrastucture;
using SchemeEditor.Infrastucture.Mapping;
using SchemeEditor.Wpf.ViewModels;
using SchemeEditorShared.V2;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;

namespace SchemeEditor.ViewModels
{
    public class FiberViewModel : WavelengthParameterizedViewModel<FiberWavelengthParametersViewModel>, IDisposable
    {
        private string _selectedType = "Custom";
        
        public FiberViewModel(SchemeViewModel scheme) : base(scheme)
        {
            // Each new fiber starts with one open incoming and one open outgoing connection.
            ConnectionViewModel.CreateOpenIncomingConnection(this);
            ConnectionViewModel.CreateOpenOutgoingConnection(this);
        }

        [Infrastucture.Persistent]
        public double Length
        {
            get { return _length; }
            set
            {
                if (_length.Equals(value))
                {
                    return;
                }

                _length = value;
                NotifyOfPropertyChange(() => Length);
                // IsPatchcord and IsFiber are computed from Length, so they are announced here
                // too, or bound views would keep the old classification.
                NotifyOfPropertyChange(() => IsPatchcord);
                NotifyOfPropertyChange(() => IsFiber);
            }
        }

        public SimpleParameterViewModel LengthViewModel
        {
            get { return _lengthViewModel; }
            set
            {
                if (_lengthViewModel == value)
                {
                    return;
                }

                _lengthViewModel = value;
                NotifyOfPropertyChange(() => LengthViewModel);
            }
        }

        public List<string> Types
        {
            get
            {
                return _types;
            }
            set
            {
                if (_types == value)
                {
                    return;
                }

                _types = value;

                // When the list changes, a Custom fiber keeps its current parameters; only a named
                // type re-reads them.
                if (SelectedType != "Custom")
                {
                    ReInitParametersForSelectedType();
                }
            }
        }

        public override string SelectedType
        {
            get { return _selectedType; }
            set
            {
                if (_selectedType == value)
                {
                    return;
                }
                _selectedType = value;
                // Parameters are rebuilt before the change is announced, so SelectedType listeners
                // observe the new parameter set.
                ReInitParametersForSelectedType();
                NotifyOfPropertyChange(() => SelectedType);
                NotifyOfPropertyChange(() => IsEditable);
            }
        }

        public bool IsEditable
        {
            // Only a Custom fiber in an editable scheme can be edited; any other selected type
            // locks it.
            get { return SchemeViewModel.IsEditable && SelectedType == "Custom"; }
        }

        public bool IsPatchcord
        {
            // A length of 0.1 or less counts as a patch cord: 0.1 gives true, while 0.10001 gives
            // false and makes IsFiber true.
            get { return Length <= 0.1; }
        }

        public bool IsFiber
        {
            get { return !IsPatchcord; }
        }

        public FiberViewModel Initialize()
        {
            // The editor text starts from the current Length in invariant culture, so 10.5 shows
            // as "10.5" whatever the user's locale.
            LengthViewModel = new SimpleParameterViewModel
            {
                ParameterName = "Length",
                StringValue = Length.ToString(CultureInfo.InvariantCulture),
                IsValid = s => SimpleParameterViewModel.IsPositiveDouble(s),
                WhyNotValid = s => SimpleParameterViewModel.WhyNotPositiveDouble(s),
            };
            _subscription = CompositionObserver.TrackProp(LengthViewModel)
                .RegisterHandler(lengthVm => lengthVm.StringValue, lengthVm =>
                {
                    // Text that fails validation leaves Length unchanged; valid text is rounded to
                    // five decimals, so "1.234567" stores 1.23457.
                    if (!lengthVm.HasErrors)
                    {
                        Length = Math.Round(SimpleParameterViewModel
                            .GetDouble(lengthVm.StringValue), 5);
                    }
                });
            return this;
        }

        public override void Remove()
        {
            base.Remove();
            // Releases the StringValue subscription made in Initialize, so the handler no longer
            // writes to Length.
            Dispose();
        }

        private void ReInitParametersForSelectedType()
        {
            // With no type list or no selected type nothing is cleared, so the existing parameters
            // survive.
            if (Types == null)
            {
                return;
            }
            if (!Types.Any())
            {
                return;
            }

            if (string.IsNullOrEmpty(SelectedType))
            {
                return;
            }

            // Each set is removed by selecting it and calling RemoveSelectedWavelength; the loop
            // walks a ToList copy because the removal changes Parameters while it runs.
            foreach (var parameter in Parameters.ToList())
            {
                SelectedWavelengthParameters = parameter;
                RemoveSelectedWavelength();
            }

            // A named standard fiber supplies its own wavelength parameters; a name with no
            // matching standard fiber falls through and is treated like Custom.
            if (SelectedType != "Custom" && SchemeViewModelProvider.StandardFibers.Any(x => x.SelectedType == SelectedType))
            {
                var standardFiber = SchemeViewModelProvider.StandardFibers.First(x => x.SelectedType == SelectedType);

                ChildSchemeToViewModelMappingProfile.MapWavelengthParameters<Fiber.WavelengthParameters, FiberWavelengthParametersViewModel>(standardFiber.Parameters, this);
                return;
            }

            // Custom or unmatched types get fresh parameter sets for the wavelengths defined
            // elsewhere in the scheme, excluding this fiber.
            SchemeViewModel.FillWavelengths(this, SchemeViewModel.GetDefinedWavelengthsExclude(this));
        }

        public void Dispose()
        {
            _subscription?.Dispose();
            // Clearing the field turns a second Dispose into a no-op.
            _subscription = null;
        }

        public static FiberViewModel CreateDefault(SchemeViewModel scheme)
        {
            // Length is set before Initialize so the text editor starts at "10".
            return new FiberViewModel(scheme) {Length = 10}.Initialize();
        }

        private System.IDisposable _subscription;
        private double _length;
        private SimpleParameterViewModel _lengthViewModel;
        private List<string> _types;
    }
}
