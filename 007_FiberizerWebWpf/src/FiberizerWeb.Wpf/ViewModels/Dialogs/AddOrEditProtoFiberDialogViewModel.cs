/*
 * Backs a dialog that creates or edits a fiber type. The edited ApiFiberType is held in Model: its
 * name is edited in place, and its per-wavelength parameters are edited as a collection of child
 * view models. Initialize must run first, because it builds Parameters and later steps such as
 * Update read that collection. BeforeSave writes the edited parameters back into Model. Name
 * errors are kept in a per-property dictionary exposed through INotifyDataErrorInfo, and every
 * change to the name or the parameter list recomputes CanOk, which needs a non-empty name, no
 * errors and at least one parameter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Caliburn.Micro;
using FiberizerApi.Shared.Models;
using Fiberizer.Common;
using FiberizerWeb.Abstract;
using FiberizerWeb.Utils;
using Languages;
using WavelengthFactory = SchemeEditor.Infrastucture.WavelengthFactory;

namespace FiberizerWeb.ViewModels.Dialogs
{
    public class AddOrEditProtoFiberDialogViewModel: ScreenDialogViewModel, INotifyDataErrorInfo
        ,IChecksWavelength
    {
        public enum DialogMode 
        {
            New,
            Edit
        }
        public DialogMode Mode { get; set; }
        
        private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();

        /// <summary>
        /// An empty or null property name returns every stored message, which INotifyDataErrorInfo
        /// uses for object-level errors. An unknown name gets an empty list, and a known one gets a
        /// single message because only one is kept per property.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return _errors.Values;
            }

            if (!_errors.ContainsKey(propertyName))
            {
                return new List<string>();
            }

            return new List<string>() { _errors[propertyName] };
        }

        public bool HasErrors => _errors.Any();

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Turns a lambda such as () =&gt; Name into the property name string, so the expression
        /// and string overloads share one store.
        /// </summary>
        private void AddError<TProperty>(System.Linq.Expressions.Expression<Func<TProperty>> property, string error)
        {
            AddError(Caliburn.Micro.ExpressionExtensions.GetMemberInfo(property).Name, error);
        }

        private void RemoveError<TProperty>(System.Linq.Expressions.Expression<Func<TProperty>> property)
        {
            RemoveError(Caliburn.Micro.ExpressionExtensions.GetMemberInfo(property).Name);            
        }

        /// <summary>
        /// Overwrites any earlier message for the property and raises ErrorsChanged every time,
        /// even when the text is unchanged.
        /// </summary>
        private void AddError(string propertyName, string error)
        {
            _errors[propertyName] = error;

            ErrorsChanged.Raise(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises ErrorsChanged only when a message was actually removed.
        /// </summary>
        private void RemoveError(string propertyName)
        {
            if (!_errors.ContainsKey(propertyName))
            {
                return;
            }

            _errors.Remove(propertyName);

            ErrorsChanged.Raise(this, new DataErrorsChangedEventArgs(propertyName));
        }

        public ApiFiberType Model { get; set; }

        /// <summary>
        /// Reads and writes Model.Name directly, so Model must be set before the view binds. The
        /// new value is validated before the change is announced, so the error state is already
        /// current when the UI rereads it.
        /// </summary>
        public string Name
        {
            get { return Model.Name; }
            set
            {
                if (Model.Name == value)
                {
                    return;
                }

                Model.Name = value;
                Validate();
                NotifyOfPropertyChange(() => Name);
            }
        }


        public string Header => Mode == DialogMode.New ? Strings.IDS_New_fiber : Strings.IDS_Edit_fiber;

        private ObservableCollection<ProtoFiberParameterViewModel> _parameters;

        public ObservableCollection<ProtoFiberParameterViewModel> Parameters
        {
            get { return _parameters; }
            set
            {
                if (_parameters == value)
                {
                    return;
                }

                _parameters = value;
                NotifyOfPropertyChange(() => Parameters);
            }
        }

        private ProtoFiberParameterViewModel _selectedParameter;

        public ProtoFiberParameterViewModel SelectedParameter
        {
            get { return _selectedParameter; }
            set
            {
                if (_selectedParameter == value)
                {
                    return;
                }

                _selectedParameter = value;
                NotifyOfPropertyChange(() => SelectedParameter);
                NotifyOfPropertyChange(() => CanRemoveParameter);
            }
        }

        /// <summary>
        /// An empty name records an error. Update then recomputes CanOk, which reads Parameters, so
        /// Initialize must have run before this.
        /// </summary>
        private void Validate()
        {
            if (string.IsNullOrEmpty(Name))
            {
                AddError(() => Name, Strings.IDS_Cannot_be_empty);
            }
            else
            {
                RemoveError(() => Name);
            }

            Update();
        }


        private AddOrEditProtoFiberDialogViewModel Update()
        {
            CanOk = string.IsNullOrEmpty(Name) == false &&
                    HasErrors == false &&
                    Parameters.Any();

            return this;
        }

        /// <summary>
        /// Builds the child view models from Model.Parameters, and seeds one parameter per standard
        /// wavelength from WavelengthFactory when there are none. It returns this after Update, so
        /// calls can be chained and CanOk starts out correct.
        /// </summary>
        public AddOrEditProtoFiberDialogViewModel Initialize()
        {
            IEnumerable<ProtoFiberParameterViewModel> parameters = ProtoFiberParameterViewModel.FromApiFiberParams(Model.Parameters);

            if (!parameters.Any())
            {
                parameters = new WavelengthFactory()
                    .StandardWavelengths.Select(ProtoFiberParameterViewModel.Create);
            }

            Parameters = new ObservableCollection<ProtoFiberParameterViewModel>(parameters);

            // Each child gets this dialog as Parent, and the handler below does the same for items
            // added later, such as those from AddParameter. The handler reacts only to Add actions
            // and is attached only to this collection instance.
            foreach (ProtoFiberParameterViewModel x in Parameters)
            {
                x.Parent = this;
            }
            
            Parameters.CollectionChanged += (sender, args) =>
            {
                if (args.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                {
                    return;
                }

                foreach (ProtoFiberParameterViewModel x in args.NewItems.OfType<ProtoFiberParameterViewModel>())
                {
                    x.Parent = this;
                }
            };

            return Update();
        }

        /// <summary>
        /// Copies the edited parameters back into Model; until this runs, Model.Parameters still
        /// holds the values loaded by Initialize.
        /// </summary>
        public AddOrEditProtoFiberDialogViewModel BeforeSave()
        {
            Model.Parameters = ProtoFiberParameterViewModel.ToApiFiberParams(Parameters);

            return this;
        }


        /// <summary>
        /// Compares with exact double equality, so 1310 and 1310.0000001 count as different
        /// wavelengths.
        /// </summary>
        public bool IsWavelengthUsed(double value)
        {
            return Parameters.Any(x => x.Wavelength.Equals(value));
        }


        /// <summary>
        /// Keeps the selection at the removed item's index, or moves it to the new last item.
        /// Example: with three items and the third selected, n is 2, the count drops to 2, Math.Min
        /// gives 1, and the new last item is selected. With no selection, IndexOf gives -1, so
        /// nothing is removed or reselected.
        /// </summary>
        public void RemoveParameter()
        {
            int n = Parameters.IndexOf(SelectedParameter);

            Parameters.Remove(SelectedParameter);

            n = Math.Min(Parameters.Count - 1, n);

            if (n >= 0)
            {
                SelectedParameter = Parameters[n];
            }

            // Update must run here because removing the last parameter has to disable OK.
            Update();
        }


        public bool CanRemoveParameter => SelectedParameter != null;

        /// <summary>
        /// The new parameter takes its wavelength from NewWavelength and is selected at once. If
        /// the list was empty, adding it makes OK possible again.
        /// </summary>
        public void AddParameter()
        {
            ProtoFiberParameterViewModel p = ProtoFiberParameterViewModel.Create(NewWavelength);

            Parameters.Add(p);

            SelectedParameter = p;

            Update();
        }

        /// <summary>
        /// Recomputed on every read from the wavelengths currently in Parameters, which are handed
        /// to WavelengthFactory to produce the value.
        /// </summary>
        private double  NewWavelength =>  new WavelengthFactory(Parameters.Select(x => x.Wavelength)).GenerateNew();

        public bool CanAddParameter => true;        
    }
}
