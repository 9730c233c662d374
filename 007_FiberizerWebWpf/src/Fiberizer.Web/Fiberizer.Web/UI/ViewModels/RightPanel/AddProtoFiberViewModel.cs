/*
 * Edits a fiber prototype: a name plus a list of wavelength parameter rows, with commands to add
 * and remove rows. The constructor builds the rows from the API fiber type, or from the standard
 * wavelengths when creating a fiber that has none. It points each row's Parent at this view model,
 * which implements IChecksWavelength. Update recomputes CanOk after a name change or a row is
 * added or removed. GetProtoFiber turns the current state into a new ApiFiberType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Caliburn.Micro;
using FiberizerApi.Shared.Models;
using FiberizerWeb.Abstract;
using FiberizerWeb.Utils;
using FiberizerWeb.ViewModels.Dialogs;
using Languages;
using WavelengthFactory = SchemeEditor.Infrastucture.WavelengthFactory;

namespace FiberizerWeb.ViewModels.RightPanel
{
	public class AddProtoFiberViewModel : OverlapRightPanelViewModel, INotifyDataErrorInfo, IChecksWavelength
	{
		private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();
		private string _name;
		private ObservableCollection<ProtoFiberParameterViewModel> _parameters;
		private ProtoFiberParameterViewModel _selectedParameter;

		#region INotifyDataErrorInfo

		public IEnumerable GetErrors(string propertyName)
		{
			if (string.IsNullOrEmpty(propertyName)) return _errors.Values;
			return _errors.ContainsKey(propertyName)
				? new List<string>(new[] { _errors[propertyName] })
				: new List<string>();
		}

		public bool HasErrors
		{
			get { return _errors.Any(); }
		}

		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		#endregion

		private void AddError<TProperty>(System.Linq.Expressions.Expression<Func<TProperty>> property, string error)
		{
			AddError(property.GetMemberInfo().Name, error);
		}

		private void RemoveError<TProperty>(System.Linq.Expressions.Expression<Func<TProperty>> property)
		{
			RemoveError(property.GetMemberInfo().Name);
		}

		private void AddError(string propertyName, string error)
		{
			_errors[propertyName] = error;
			ErrorsChanged.Raise(this, new DataErrorsChangedEventArgs(propertyName));
		}

		private void RemoveError(string propertyName)
		{
			if (!_errors.ContainsKey(propertyName)) return;
			_errors.Remove(propertyName);
			ErrorsChanged.Raise(this, new DataErrorsChangedEventArgs(propertyName));
		}

		public string Name
		{
			get { return _name; }
			set
			{
				if (_name == value) return;
				_name = value;
				Validate();
				NotifyOfPropertyChange(() => Name);
			}
		}

		public ObservableCollection<ProtoFiberParameterViewModel> Parameters
		{
			get { return _parameters; }
			set
			{
				if (_parameters == value) return;
				_parameters = value;
				NotifyOfPropertyChange(() => Parameters);
			}
		}

		public ProtoFiberParameterViewModel SelectedParameter
		{
			get { return _selectedParameter; }
			set
			{
				if (_selectedParameter == value) return;
				_selectedParameter = value;
				NotifyOfPropertyChange(() => SelectedParameter);
				NotifyOfPropertyChange(() => CanRemoveParameter);
			}
		}

		public AddProtoFiberViewModel(ApiFiberType protoFiber, bool editMode = false)
		{
			_name = protoFiber.Name;
			var parameters = ProtoFiberParameterViewModel.FromApiFiberParams(protoFiber.Parameters);
			// Standard wavelengths are filled in only when creating a fiber; in edit mode an empty
			// parameter list stays empty.
			if (!editMode && !parameters.Any())
				parameters =
					new WavelengthFactory().StandardWavelengths.Select(ProtoFiberParameterViewModel.Create).ToList();
			Parameters = new ObservableCollection<ProtoFiberParameterViewModel>(parameters);
			foreach (var parameter in Parameters) parameter.Parent = this;
			// Only Add actions are handled, so rows placed through a Replace action do not get
			// Parent set.
			Parameters.CollectionChanged += (sender, args) =>
			{
				if (NotifyCollectionChangedAction.Add != args.Action) return;
				foreach (var item in args.NewItems.OfType<ProtoFiberParameterViewModel>())
					item.Parent = this;
			};

			// Sets the initial CanOk without validating the name; an empty name shows no error
			// until the user edits it.
			Update();
		}

		public ApiFiberType GetProtoFiber()
		{
			return new ApiFiberType
			{
				Id = Guid.NewGuid(),
				Name = Name,
				Parameters = ProtoFiberParameterViewModel.ToApiFiberParams(Parameters)
			};
		}

		private void Validate()
		{
			if (string.IsNullOrEmpty(Name))
				AddError(() => Name, Strings.IDS_Cannot_be_empty);
			else RemoveError(() => Name);

			Update();
		}

		private void Update()
		{
			CanOk = !string.IsNullOrEmpty(Name) &&
			        !HasErrors &&
			        Parameters.Any();
		}

		public bool IsWavelengthUsed(double value)
		{
			// Compares wavelengths by exact double equality.
			return Parameters.Any(x => x.Wavelength.Equals(value));
		}

		public void RemoveParameter()
		{
			// After removal, the row at the same index is selected, or the new last row if the
			// removed row was last. Removing index 4 of 5 rows clamps the index to 3. If no rows
			// remain, the index is -1 and the selection is left unchanged.
			var idx = Parameters.IndexOf(SelectedParameter);
			Parameters.Remove(SelectedParameter);
			idx = Math.Min(Parameters.Count - 1, idx);
			if (0 <= idx) SelectedParameter = Parameters[idx];
			Update();
		}

		public bool CanRemoveParameter
		{
			get { return SelectedParameter != null; }
		}

		public void AddParameter()
		{
			var newParameter = ProtoFiberParameterViewModel.Create(NewWavelength);
			Parameters.Add(newParameter);
			SelectedParameter = newParameter;
			Update();
		}

		private double NewWavelength
		{
			// The factory is seeded with the wavelengths already in use before GenerateNew picks a
			// value.
			get { return new WavelengthFactory(Parameters.Select(x => x.Wavelength)).GenerateNew(); }
		}

		public bool CanAddParameter
		{
			get { return true; }
		}
	}
}
