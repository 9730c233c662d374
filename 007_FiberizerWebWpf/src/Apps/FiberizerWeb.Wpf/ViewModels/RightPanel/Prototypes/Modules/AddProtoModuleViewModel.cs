/*
 * Edits a prototype module in a side panel. Initialize copies the module's fibers into per-fiber
 * row view models that all share one pick list: the fiber types sorted by name, followed by a
 * NewCommand entry and an EditCommand entry. The Name, Make, AdditionalInformation and
 * NumberOfFibers setters rerun Validate, which fills the per-property error map behind
 * INotifyDataErrorInfo and recomputes CanOk. NewCommand and EditCommand messages from the event
 * aggregator run proto-fiber tasks and splice their results into the shared list just before the
 * two command entries. PrepareResult writes the name, chosen type ids and colours back into the
 * module, and the aggregator subscription lasts until Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Caliburn.Micro;
using FiberizerApi.Shared.Models;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.Tasks;
using FiberizerWeb.Utils;
using InventoryProj.Common.PCL.Models.Portable;
using InventoryProj.Common.PCL.Utils;
using Fiber = FiberizerWeb.FiberizerWebDataOperationsService.Fiber;

namespace FiberizerWeb.ViewModels.RightPanel
{
	public class AddProtoModuleViewModel : OverlapRightPanelViewModel, IHandleWithTask<NewCommand>,
		IHandleWithTask<EditCommand>, INotifyDataErrorInfo, IDisposable
	{
		private string _name;
		private int _numberOfFibers;
		private readonly Dictionary<Guid, ApiFiberType> _protoFibers;
		private readonly Dictionary<Guid, ProtoCable> _protoCables;
		private readonly Dictionary<Guid, ProtoCable> _protoModules;
		private ObservableCollection<FiberInProtoModuleViewModel> _fibers;
		private readonly IEventAggregator _eventAggregator;
		/// <summary>
		/// Shared pick list for every fiber row; Append relies on the two command entries staying
		/// in the last two positions.
		/// </summary>
		private ObservableCollection<object> _globalProtoFibersCollection;

		#region [ Fields for INotifyDataErrorInfo ]
		/// <summary>
		/// Holds one message per property, so adding a second error for the same property
		/// overwrites the first.
		/// </summary>
		private readonly Dictionary<string, string> _errors = new Dictionary<string, string>( );

		/// <summary>
		/// A null or empty name returns every message; a property with no entry gets an empty list
		/// rather than null.
		/// </summary>
		public IEnumerable GetErrors(string propertyName)
		{
			if (String.IsNullOrEmpty(propertyName))
			{
				return _errors.Values;
			}

			if (!_errors.ContainsKey(propertyName))
			{
				return new List<string>( );
			}

			return new List<string>
			{
				_errors[propertyName]
			};
		}
		public bool HasErrors { get { return _errors.Any( ); } }
		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		private void AddError<TProperty>(Expression<Func<TProperty>> property, string error)
		{
			AddError(property.GetMemberInfo( )
				.Name, error);
		}

		private void RemoveError<TProperty>(Expression<Func<TProperty>> property)
		{
			RemoveError(property.GetMemberInfo( )
				.Name);
		}

		private void AddError(string propertyName, string error)
		{
			_errors[propertyName] = error;
			ErrorsChanged.Raise(this, new DataErrorsChangedEventArgs(propertyName));
		}

		private void RemoveError(string propertyName)
		{
			if (!_errors.ContainsKey(propertyName))
			{
				return;
			}

			_errors.Remove(propertyName);
			ErrorsChanged.Raise(this, new DataErrorsChangedEventArgs(propertyName));
		}

		#endregion
		#region [ Public properties ]
		public ModuleType Model { get; private set; }
		public PortableColor[] KnownPortableColors { get { return PortableColorExtensions.AllColors; } }
		/// <summary>
		/// The getter maps a null module colour to a default through DefaultForNull; unlike the
		/// text setters, this setter does not rerun Validate.
		/// </summary>
		public PortableColor? Color
		{
			get
			{
				return Model.ProtoModule.Color.DefaultForNull( );
			}
			set
			{
				if (Color.Equals(value))
				{
					return;
				}

				Model.ProtoModule.Color = value.Value.ToNullable( );

				NotifyOfPropertyChange(( ) => Color);
			}
		}
		/// <summary>
		/// Kept in a field and copied into the module only by PrepareResult, so edits stay local
		/// until then.
		/// </summary>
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
				Validate( );
				NotifyOfPropertyChange(( ) => Name);
			}
		}

		public string Make
		{
			get
			{
				return Model.ProtoModule.Make;
			}
			set
			{
				if (Make == value)
				{
					return;
				}
				Model.ProtoModule.Make = value;
				Validate( );
				NotifyOfPropertyChange(( ) => Make);
			}
		}

		public string AdditionalInformation
		{
			get
			{
				return Model.ProtoModule.AdditionalInformation;
			}
			set
			{
				if (AdditionalInformation == value)
				{
					return;
				}
				Model.ProtoModule.AdditionalInformation = value;
				Validate( );
				NotifyOfPropertyChange(( ) => AdditionalInformation);
			}
		}

		public int NumberOfFibers
		{
			get
			{
				return _numberOfFibers;
			}
			set
			{
				if (_numberOfFibers == value)
				{
					return;
				}
				_numberOfFibers = value;
				// The list is resized only for an in-range count; an out-of-range value leaves the
				// rows as they are, and Validate then turns CanOk off because the row count no
				// longer matches.
				if (NumberOfFibersIsValid && _numberOfFibers != Fibers.Count)
				{
					ResizeFibers( );
				}
				Validate( );
				NotifyOfPropertyChange(( ) => NumberOfFibers);
			}
		}

		private int _minNumberOfFibers = 1;

		public bool NumberOfFibersIsValid
		{
			get
			{
				// The range is the minimum up to 127 inclusive; with the default minimum of 1, a
				// value of 128 is invalid.
				return _minNumberOfFibers <= _numberOfFibers && _numberOfFibers < 128;
			}
		}

		/// <summary>
		/// Returns this so the call can be chained, typed as the base panel view model.
		/// </summary>
		public OverlapRightPanelViewModel MinNumberOfFibers(int minNumberOfFibers)
		{
			_minNumberOfFibers = minNumberOfFibers;
			return this;
		}

		public ObservableCollection<FiberInProtoModuleViewModel> Fibers
		{
			get
			{
				return _fibers;
			}
			set
			{
				if (ReferenceEquals(_fibers, value))
				{
					return;
				}

				_fibers = value;
				NotifyOfPropertyChange(( ) => Fibers);
			}
		}
		#endregion
		public AddProtoModuleViewModel(IEventAggregator eventAggregator)
		{
			_eventAggregator = eventAggregator;
			_eventAggregator.Subscribe(this);
			_protoFibers = IoC.Get<InfrastructureProvider>( )
				.Infrastructure.Prototypes.FiberTypes;
			_protoCables = IoC.Get<InfrastructureProvider>( )
				.Infrastructure.Prototypes.ProtoCables;
			_protoModules = IoC.Get<InfrastructureProvider>( )
				.Infrastructure.Prototypes.ProtoModules;

		}

		/// <summary>
		/// InitFibers must run before NumberOfFibers is set, because the setter compares against
		/// Fibers.Count and Validate reads Fibers. A module with no fibers leaves the count at 0,
		/// so the setter returns early and Validate does not run.
		/// </summary>
		public AddProtoModuleViewModel Initialize(ModuleType model)
		{
			Model = model;
			_name = model.ProtoModule.Name;
			InitFibers( );
			NumberOfFibers = Fibers.Count;
			return this;
		}

		private void InitFibers()
		{
			_globalProtoFibersCollection =
				new ObservableCollection<object>(
					_protoFibers.Values
						.OrderBy(x => x.Name)
						.Concat(new object[]
						{
							new NewCommand( ),
							new EditCommand( )
						}));

			// Each row works on a copy of the model's fiber.
			Fibers = new ObservableCollection<FiberInProtoModuleViewModel>(
				Model.Fibers.Select(x => IoC.Get<FiberInProtoModuleViewModel>( ).Initialize(Fiber.Copy(x), _globalProtoFibersCollection)));
		}

		private void ResizeFibers()
		{
			// Exactly one count is nonzero. For example, 12 rows with a target of 8 removes 4 rows
			// from the end, and 12 rows with a target of 15 adds 3.
			var removeCount = Math.Max(0, Fibers.Count - _numberOfFibers);
			var addCount = Math.Max(0, _numberOfFibers - Fibers.Count);

			if (0 < removeCount)
			{
				for (var i = 0; i < removeCount; i++)
				{
					Fibers.RemoveAt(Fibers.Count - 1);
				}
			}
			if (0 < addCount)
			{
				// New rows default to the alphabetically first fiber type; First throws when no
				// fiber types exist.
				var firstProtoFiber = _protoFibers.Values.OrderBy(x => x.Name).First( );
				for (var i = 0; i < addCount; i++)
				{
					// The id is taken before the row is added, so new ids continue from the
					// current count: with 8 rows, the new ids are 8, 9, 10.
					var item = IoC.Get<FiberInProtoModuleViewModel>( ).Initialize(new Fiber
					{
						Id = Fibers.Count,
						ProtoFiber = firstProtoFiber
					}, _globalProtoFibersCollection);
					// The colour index is one ahead of the new id and wraps around the palette.
					// With 8 existing rows and 12 colours, the row with id 8 gets colour index 9.
					item.PortableColor = item.KnownPortableColors[(Fibers.Count + 1) % item.KnownPortableColors.Length];
					Fibers.Add(item);
				}
			}
		}

		private void Validate()
		{
			CanOk = true;
			// A name clashes when any proto cable or other proto module already uses it; the
			// module being edited is excluded by reference.
			if (_protoCables.Values
				.Concat(_protoModules.Values).Where(x => x != Model.ProtoModule).Any(x => x.Name == Name))
			{
				AddError(( ) => Name, string.Format(Languages.Strings.IDS_X_name_is_already_used, Name));
			}
			else
			{
				RemoveError(( ) => Name);
			}
			// Only the lower bound produces an error message here; the upper limit of 127 is
			// enforced only through CanOk.
			if (_numberOfFibers < _minNumberOfFibers)
			{
				AddError(( ) => NumberOfFibers, Languages.Strings.IDS_should_be_greater_than + " " + 0);
			}
			else
			{
				RemoveError(( ) => NumberOfFibers);
			}

			if (!String.IsNullOrEmpty(Make) && 128 < Make.Length)
			{
				AddError(( ) => Make, String.Format(Languages.Strings.IDS_Cannot_exceed, 128));
			}
			else
			{
				RemoveError(( ) => Make);
			}
			if (!String.IsNullOrEmpty(AdditionalInformation) && 255 < AdditionalInformation.Length)
			{
				AddError(( ) => AdditionalInformation, String.Format(Languages.Strings.IDS_Cannot_exceed, 255));
			}
			else
			{
				RemoveError(( ) => AdditionalInformation);
			}

			// OK is blocked by any of these: an empty name, a row count that differs from the
			// target, a count out of range, any recorded error, or a row whose selection is not a
			// fiber type (for example, a command entry).
			CanOk = !new Func<bool>[]
			{
				( ) => String.IsNullOrEmpty(Name),
				( ) => Fibers.Count != _numberOfFibers,
				( ) => ! NumberOfFibersIsValid,
				( ) => HasErrors,
				( ) => ! Fibers.All(x => x.SelectedProtoFiber is ApiFiberType)
			}.Any(x => x( ));
		}

		/// <summary>
		/// Inserts ahead of the two command entries. With 5 types plus 2 commands (count 7), the
		/// new type lands at index 5.
		/// </summary>
		private void Append(ApiFiberType newItem)
		{
			_globalProtoFibersCollection.Insert(_globalProtoFibersCollection.Count - 2, newItem);
		}
		/// <summary>
		/// The newly created type is added to the shared list and becomes the selection of the row
		/// that sent the command.
		/// </summary>
		public async Task Handle(NewCommand message)
		{
			var task = IoC.Get<AddProtoFiberTask>( );
			await task.RunAsync( );
			if (task.ProtoFiberWasCreated)
			{
				Append(task.NewProtoFiber);
				message.Sender.SelectedProtoFiber = task.NewProtoFiber;
			}
		}

		/// <summary>
		/// The editor receives the fiber types that are currently in use. Removals are applied
		/// before additions to the shared list.
		/// </summary>
		public async Task Handle(EditCommand message)
		{
			var currentlySelectedProtoFibers = Fibers.Select(x => x.SelectedProtoFiber)
				.OfType<ApiFiberType>( );

			var task = IoC.Get<EditProtoFiberListTask>( );

			await task.CurrentlySelectedProtoFibers(currentlySelectedProtoFibers).RunAsync( );

			if (task.Result != null
				&& task.Result.IsAny)
			{
				foreach (var x in task.Result.Removed )
				{
					_globalProtoFibersCollection.Remove(x);
				}

				foreach (var x in task.Result.New )
				{
					Append(x);
				}
			}
		}

		/// <summary>
		/// The cast assumes every row holds a fiber type, which CanOk requires. Children and
		/// ChildColors are filled in row order, so index i of each list describes the same fiber.
		/// </summary>
		public AddProtoModuleViewModel PrepareResult()
		{
			var model = Model.ProtoModule;
			model.Name = Name;
			model.Children.Clear( );
			model.Children.AddRange(Fibers.Select(x => ((ApiFiberType)x.SelectedProtoFiber).Id));
			model.ChildColors.Clear( );

			model.ChildColors.AddRange(Fibers.Select(x => x.PortableColor.Value.ToNullable( )));

			Model.Initialize(_protoFibers);

			return this;
		}

		public void Dispose()
		{
			_eventAggregator.Unsubscribe(this);
		}
	}
}
