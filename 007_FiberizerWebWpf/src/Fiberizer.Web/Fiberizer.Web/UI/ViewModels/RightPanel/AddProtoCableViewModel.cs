/*
 * Edits a cable prototype: its name, make, additional information and an ordered list of module
 * rows, each with a module type and colour. Callers may first set MinNumberOfModules and
 * MinNumberOfFibersInModules, then must call Initialize before anything reads Make or
 * AdditionalInformation, because both go straight to Model. Each property setter runs Validate,
 * which refreshes the per-property errors reported through INotifyDataErrorInfo and recomputes
 * CanOk. Changing NumberOfModules grows or shrinks Modules at its end. PrepareResult writes the
 * edited values back into Model.ProtoCable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Caliburn.Micro;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.Utils;
using InventoryProj.Common.PCL.Utils;
using Languages;
using Module = FiberizerWeb.FiberizerWebDataOperationsService.Module;

namespace FiberizerWeb.ViewModels.RightPanel
{
	public class AddProtoCableViewModel : OverlapRightPanelViewModel, INotifyDataErrorInfo
	{
		/// <summary>
		/// The prototype dictionaries are fetched once, when the instance is created. Name
		/// uniqueness is checked against both cables and modules.
		/// </summary>
		private readonly Dictionary<Guid, ModuleType> _moduleTypes = IoC.Get<InfrastructureProvider>().Infrastructure.Prototypes.ModuleTypes;
		private readonly Dictionary<Guid, ProtoCable> _protoCables = IoC.Get<InfrastructureProvider>().Infrastructure.Prototypes.ProtoCables;
		private readonly Dictionary<Guid, ProtoCable> _protoModules = IoC.Get<InfrastructureProvider>().Infrastructure.Prototypes.ProtoModules;

		/// <summary>
		/// Holds at most one message per property name. HasErrors is true whenever any entry
		/// exists.
		/// </summary>
		private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();
		private string _name;
		private int _numberOfModules;
		/// <summary>
		/// Lower bound used by both NumberOfModulesIsValid and Validate; defaults to one module.
		/// </summary>
		private int _minNumberOfModules = 1;
		/// <summary>
		/// Keyed by module Id; each value is the smallest fiber count a module type must have to be
		/// offered for that module.
		/// </summary>
		private Dictionary<int, int> _minNumberOfFibersInModules;
		private ObservableCollection<ModuleInProtoCableViewModel> _modules;
		/// <summary>
		/// All module types sorted by name. New rows share this list, and it is the fallback for
		/// modules with no fiber minimum.
		/// </summary>
		private ObservableCollection<ModuleType> _globalModuleTypeCollection;

		public CableType Model { get; private set; }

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


		public string Make
		{
			get { return Model.ProtoCable.Make; }
			set
			{
				if (Make == value) return;
				Model.ProtoCable.Make = value;
				Validate();
				NotifyOfPropertyChange(() => Make);
			}
		}

		public string AdditionalInformation
		{
			get { return Model.ProtoCable.AdditionalInformation; }
			set
			{
				if (AdditionalInformation == value) return;
				Model.ProtoCable.AdditionalInformation = value;
				Validate();
				NotifyOfPropertyChange(() => AdditionalInformation);
			}
		}

		public int NumberOfModules
		{
			get { return _numberOfModules; }
			set
			{
				if (_numberOfModules == value) return;
				_numberOfModules = value;
				// The rows are resized only for in-range values. An out-of-range count stays in
				// the field while Modules keeps its old size, and the count mismatch then keeps
				// CanOk false.
				if (NumberOfModulesIsValid
				    && _numberOfModules != Modules.Count) ResizeModules();
				Validate();
				NotifyOfPropertyChange(() => NumberOfModules);
			}
		}

		#region INotifyDataErrorInfo

		public IEnumerable GetErrors(string propertyName)
		{
			// A null or empty name asks for entity-level errors, so every stored message is
			// returned.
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
			// The expression is used only for its member name, so () => Name stores the error
			// under "Name".
			AddError(property.GetMemberInfo().Name, error);
		}

		private void RemoveError<TProperty>(System.Linq.Expressions.Expression<Func<TProperty>> property)
		{
			RemoveError(property.GetMemberInfo().Name);
		}

		private void AddError(string propertyName, string error)
		{
			// Replaces any earlier message for the property and raises ErrorsChanged even if the
			// text is the same.
			_errors[propertyName] = error;
			ErrorsChanged.Raise(this, new DataErrorsChangedEventArgs(propertyName));
		}

		private void RemoveError(string propertyName)
		{
			// ErrorsChanged is raised only when an error was actually cleared.
			if (!_errors.ContainsKey(propertyName)) return;
			_errors.Remove(propertyName);
			ErrorsChanged.Raise(this, new DataErrorsChangedEventArgs(propertyName));
		}

		public bool NumberOfModulesIsValid
		{
			// Accepts counts from the minimum up to 127. With the default minimum of 1, the values
			// 0 and 128 are both invalid.
			get { return _minNumberOfModules <= _numberOfModules && _numberOfModules < 128; }
		}

		public AddProtoCableViewModel MinNumberOfModules(int minNumberOfModules)
		{
			_minNumberOfModules = minNumberOfModules;
			return this;
		}

		/// <summary>
		/// Must be called before Initialize, because InitModules reads this map only once, while it
		/// builds each row's type list.
		/// </summary>
		public AddProtoCableViewModel MinNumberOfFibersInModules(Dictionary<int, int> minNumberOfFibersInModules)
		{
			_minNumberOfFibersInModules = minNumberOfFibersInModules;
			return this;
		}

		public ObservableCollection<ModuleInProtoCableViewModel> Modules
		{
			get { return _modules; }
			set
			{
				if (_modules == value) return;
				_modules = value;
				NotifyOfPropertyChange(() => Modules);
			}
		}

		public AddProtoCableViewModel Initialize(CableType model)
		{
			Model = model;
			// Sets the field directly, so the name is not validated until NumberOfModules is
			// assigned or a property changes.
			_name = model.ProtoCable.Name;
			InitModules();
			// The count equals Modules.Count, so no resize happens. The setter still runs Validate
			// unless the count matches the field's current value, as with zero modules.
			NumberOfModules = Modules.Count;
			return this;
		}

		private void InitModules()
		{
			_globalModuleTypeCollection =
				new ObservableCollection<ModuleType>(_moduleTypes.Values.OrderBy(x => x.ProtoModule.Name));
			// For a module Id that has a minimum, only types with at least that many fibers are
			// kept. With a minimum of 12, a 24-fiber type stays and an 8-fiber type is dropped.
			Func<int, ObservableCollection<ModuleType>> filterModuleTypeCollectionByFiberCount = moduleIndex =>
			{
				if (_minNumberOfFibersInModules == null || !_minNumberOfFibersInModules.ContainsKey(moduleIndex))
					return _globalModuleTypeCollection;
				return
					new ObservableCollection<ModuleType>(_globalModuleTypeCollection.Where(y => _minNumberOfFibersInModules[moduleIndex] <= y.Fibers.Count));
			};
			// Each row wraps the result of Module.Copy for one model module, with a type list
			// filtered by that module's Id.
			Modules =
				new ObservableCollection<ModuleInProtoCableViewModel>(
					Model.Modules.Select(
						x =>
							new ModuleInProtoCableViewModel(Module.Copy(x),
								filterModuleTypeCollectionByFiberCount(x.Id))));
		}

		private void ResizeModules()
		{
			// Only one of these counts can be positive. From 5 rows to 3, the last 2 rows are
			// removed; from 3 rows to 5, 2 rows are appended.
			var countToRemove = Math.Max(0, Modules.Count - _numberOfModules);
			var countToAdd = Math.Max(0, _numberOfModules - Modules.Count);
			if (0 < countToRemove)
				for (var i = 0; i < countToRemove; i++)
					Modules.RemoveAt(Modules.Count - 1);
			if (0 >= countToAdd) return;

			// New rows default to the first module type by name. First throws if no module types
			// exist.
			var defaultModuleType = _moduleTypes.Values.OrderBy(x => x.ProtoModule.Name).First();
			for (var i = 0; i < countToAdd; i++)
			{
				// Each new row takes the current row count as its Id, giving 3 and then 4 when
				// growing from 3 rows. New rows get the unfiltered type list.
				var newModuleInProtoCableViewModel = new ModuleInProtoCableViewModel(new Module
				{
					Id = Modules.Count,
					ModuleType = defaultModuleType
				}, _globalModuleTypeCollection);

				// Colours cycle through KnownPortableColors by row index. With 12 colours, the row
				// at index 12 gets the first colour again.
				newModuleInProtoCableViewModel.PortableColor =
					newModuleInProtoCableViewModel.KnownPortableColors[Modules.Count % newModuleInProtoCableViewModel.KnownPortableColors.Length];
				Modules.Add(newModuleInProtoCableViewModel);
			}
		}

		private void Validate()
		{
			CanOk = true;

			// Any other cable or module prototype with the same name is a conflict. The model's
			// own ProtoCable is excluded, so an edited cable can keep its name.
			if (_protoCables.Values.Concat(_protoModules.Values)
				.Where(x => x != Model.ProtoCable)
				.Any(x => x.Name == Name))
				AddError(() => Name, string.Format(Strings.IDS_X_name_is_already_used, Name));
			else RemoveError(() => Name);

			if (_numberOfModules < _minNumberOfModules)
				AddError(() => NumberOfModules, Strings.IDS_should_be_greater_than + " 0");
			else RemoveError(() => NumberOfModules);
			
			// Null or empty values always pass. Only lengths over 128 characters for Make, or over
			// 255 for AdditionalInformation, are errors.
			if (!string.IsNullOrEmpty(Make) && 128 < Make.Length)
				AddError(() => Make, string.Format(Strings.IDS_Cannot_exceed, 128));
			else RemoveError(() => Make);

			if (!string.IsNullOrEmpty(AdditionalInformation) && 255 < AdditionalInformation.Length)
				AddError(() => AdditionalInformation, string.Format(Strings.IDS_Cannot_exceed, 255));
			else RemoveError(() => AdditionalInformation);

			// Each lambda is a blocking condition, and OK is enabled only when none of them holds.
			// They run after the error updates above, so HasErrors reflects this pass.
			var canOkConditions = new Func<bool>[]
			{
				() => string.IsNullOrEmpty(Name), 
				() => Modules.Count != _numberOfModules, 
				() => !NumberOfModulesIsValid, 
				() => HasErrors, 
				() => Modules.Any(x => x.SelectedModuleType == null)
			};
			CanOk = canOkConditions.All(x => !x.Invoke());
		}

		public AddProtoCableViewModel PrepareResult()
		{
			// Writes the name, then the module type Ids and colours in row order, then calls
			// Model.Initialize with the module-type dictionary. Every row must have a selected
			// type and a colour value.
			var protoCable = Model.ProtoCable;
			protoCable.Name = Name;
			protoCable.Children.Clear();
			protoCable.Children.AddRange(Modules.Select(x => x.SelectedModuleType.Id));
			protoCable.ChildColors.Clear();
			protoCable.ChildColors.AddRange(Modules.Select(x => x.PortableColor.Value.ToNullable()));
			Model.Initialize(_moduleTypes);
			return this;
		}
	}
}
