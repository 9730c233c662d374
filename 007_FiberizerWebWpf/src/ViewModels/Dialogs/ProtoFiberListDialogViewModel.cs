/*
 * Edits the list of prototype fiber types in a dialog and reports what changed. Add and edit open
 * a separate dialog per item, and each accepted action records the fiber's id in the new, edited
 * or removed set. PrepareResult reconciles those sets. Result then reads them against the current
 * list and the infrastructure's fiber-type dictionary, so it expects PrepareResult to have run
 * first. ProtoFiberParameterViewModel holds one wavelength's optical parameters, checks the
 * wavelength's range and uniqueness, and converts to and from the API model.
 */
using FiberizerApi.Shared.Models;
using FiberizerWeb.FiberizerWebDataOperationsService;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace FiberizerWeb.ViewModels.Dialogs
{
  public class ProtoFiberWithAccessRights
  {
    public ApiFiberType ProtoFiber { get; set; }
    /// <summary>
    /// Blocks removal of the item; editing stays allowed.
    /// </summary>
    public bool IsReadOnly { get; set; }
  }

  public static class CollectionExtensions
  {
    /// <summary>
    /// Returns the item to select after removing one: the next item, else the previous one, else
    /// null. For [a, b, c], removing b gives c, removing c gives b, and removing the only item
    /// gives null.
    /// </summary>
    public static T RemoveAndReturnPossibleSelectedItem<T>(this ObservableCollection<T> collection,
      T selectedItem) where T : class
    {
      var index = collection.IndexOf(selectedItem);

      collection.Remove(selectedItem);

      if (index < collection.Count) return collection[index];

      if (index != 0) return collection[index - 1];

      return null;
    }
  }

  public class ProtoFiberListDialogViewModel : Fiberizer.Common.ScreenDialogViewModel
  {
    private readonly Dictionary<Guid, ApiFiberType> _allProtoFibers;
    private readonly IWindowManager _windowManager;

    private ObservableCollection<ProtoFiberWithAccessRights> _protoFibers;
    private ProtoFiberWithAccessRights _selectedProtoFiber;
    private readonly HashSet<Guid> _newProtoFibers = new HashSet<Guid>();
    private readonly HashSet<Guid> _removedProtoFibers = new HashSet<Guid>();
    private readonly HashSet<Guid> _editedProtoFibers = new HashSet<Guid>();

    public ProtoFiberListDialogViewModel(InfrastructureProvider infrastructureProvider,
      IWindowManager windowManager)
    {
      _allProtoFibers = infrastructureProvider.Infrastructure.Prototypes.FiberTypes;
      _windowManager = windowManager;

      // OK is available from the start, so the dialog can be confirmed with no changes.
      CanOk = true;
    }

    /// <summary>
    /// Computed from the list, so it is re-notified by hand after adds and removals.
    /// </summary>
    public bool HasProtoFibers => ProtoFibers.Any();

    public ObservableCollection<ProtoFiberWithAccessRights> ProtoFibers
    {
      get { return _protoFibers; }
      set
      {
        if (Equals(_protoFibers, value)) return;

        _protoFibers = value;
        NotifyOfPropertyChange(() => ProtoFibers);
      }
    }

    public ProtoFiberWithAccessRights SelectedProtoFiber
    {
      get { return _selectedProtoFiber; }
      set
      {
        if (Equals(_selectedProtoFiber, value)) return;

        _selectedProtoFiber = value;
        NotifyOfPropertyChange(() => SelectedProtoFiber);
        // Caliburn.Micro uses these Can properties as action guards, so they are re-notified
        // whenever the selection changes.
        NotifyOfPropertyChange(() => CanAddProtoFiberAsync);
        NotifyOfPropertyChange(() => CanRemoveProtoFiber);
        NotifyOfPropertyChange(() => CanEditProtoFiberAsync);
      }
    }

    public async Task AddProtoFiberAsync()
    {
      var vm = new AddOrEditProtoFiberDialogViewModel
      {
        Model = new ApiFiberType {Id = Guid.NewGuid()}
      };

      await _windowManager.ShowDialogAsync(vm.Initialize());
      if (vm.IsOkPressed)
      {
        var protoFiber = new ProtoFiberWithAccessRights
        {
          ProtoFiber = vm.BeforeSave().Model
        };

        ProtoFibers.Add(protoFiber);
        SelectedProtoFiber = protoFiber;
        // The id is recorded as new even if this item is later edited or removed; PrepareResult
        // sorts that out.
        _newProtoFibers.Add(vm.Model.Id);
      }

      NotifyOfPropertyChange(() => HasProtoFibers);
    }

    public bool CanAddProtoFiberAsync
    {
      get { return true; }
    }

    public void RemoveProtoFiber()
    {
      // The id is recorded before the selection moves to the neighbouring item.
      _removedProtoFibers.Add(SelectedProtoFiber.ProtoFiber.Id);
      SelectedProtoFiber = ProtoFibers.RemoveAndReturnPossibleSelectedItem(SelectedProtoFiber);

      NotifyOfPropertyChange(() => HasProtoFibers);
    }

    public bool CanRemoveProtoFiber
    {
      get { return SelectedProtoFiber != null && !SelectedProtoFiber.IsReadOnly; }
    }

    public async Task EditProtoFiberAsync()
    {
      var vm = new AddOrEditProtoFiberDialogViewModel
      {
        Model = SelectedProtoFiber.ProtoFiber,
        Mode = AddOrEditProtoFiberDialogViewModel.DialogMode.Edit
      };

      await _windowManager.ShowDialogAsync(vm.Initialize());
      if (vm.IsOkPressed)
      {
        // Only the id is recorded; Result later takes the fiber itself from the infrastructure
        // dictionary.
        _editedProtoFibers.Add(vm.BeforeSave().Model.Id);
      }
    }

    public bool CanEditProtoFiberAsync
    {
      get { return SelectedProtoFiber != null; }
    }

    public ProtoFiberListDialogViewModel PrepareResult()
    {
      // Worked case: new {A, B}, removed {A, C}, edited {B, C, D}. A was added and then removed,
      // so it leaves all three sets, giving new {B}, edited {B, C, D} and removed {C}.
      var toRemoveNewProtoFibers = _newProtoFibers.Where(x => _removedProtoFibers.Contains(x)).ToList();
      _newProtoFibers.RemoveWhere(toRemoveNewProtoFibers.Contains);
      _editedProtoFibers.RemoveWhere(toRemoveNewProtoFibers.Contains);
      _removedProtoFibers.RemoveWhere(toRemoveNewProtoFibers.Contains);

      // B was added and then edited, so it stays only as new. C, being removed, then leaves
      // edited, which gives new {B}, edited {D} and removed {C}.
      var toUpdateNewProtoFibers = _newProtoFibers.Where(x => _editedProtoFibers.Contains(x)).ToList();
      _editedProtoFibers.RemoveWhere(toUpdateNewProtoFibers.Contains);
      _editedProtoFibers.RemoveWhere(x => _removedProtoFibers.Contains(x));
      return this;
    }

    public OperationResult Result
    {
      get
      {
        // New items come from the current list, so they carry their latest state; updated and
        // removed ones are looked up by id.
        var protoFiberList = ProtoFibers.Select(x => x.ProtoFiber).ToList();
        return new OperationResult
        {
          New = protoFiberList.Where(x => _newProtoFibers.Contains(x.Id)).ToList(),
          Updated = _editedProtoFibers.Select(x => _allProtoFibers[x]).ToList(),
          Removed = _removedProtoFibers.Select(x => _allProtoFibers[x]).ToList()
        };
      }
    }

    public class OperationResult
    {
      public List<ApiFiberType> New { get; set; }
      public List<ApiFiberType> Updated { get; set; }
      public List<ApiFiberType> Removed { get; set; }
      /// <summary>
      /// Assumes all three lists are set, as Result sets them.
      /// </summary>
      public bool IsAny => New.Any() || Updated.Any() || Removed.Any();
    }
  }

  public class ProtoFiberParameterViewModel : PropertyChangedBase
  {
    private double _wavelength;
    /// <summary>
    /// These defaults are kept when Create finds no table entry for the wavelength.
    /// </summary>
    private double _attenuation = 0.183;
    private double _backscatterCoefficient = -80;
    private double _refractiveIndex = 1.496;

    /// <summary>
    /// Excluded from JSON; when set, it lets the wavelength setter reject values already used by
    /// sibling parameters.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public Abstract.IChecksWavelength Parent { get; set; }

    public double Wavelength
    {
      get { return _wavelength; }
      set
      {
        // The field starts at 0 until first set. An unchanged value returns before validation;
        // otherwise values outside [1; 9999] or NaN throw ValidationException and the old value is
        // kept.
        if (_wavelength.Equals(value)) return;
        if (value < 1 || value > 9999 || double.IsNaN(value))
        {
          throw new System.ComponentModel.DataAnnotations.ValidationException(
            $"{Languages.Strings.IDS_should_be_in_range} [{1}; {9999}]");
        }

        // With a Parent set, a wavelength already in use elsewhere is rejected the same way.
        if (Parent != null && Parent.IsWavelengthUsed(value))
        {
          throw new System.ComponentModel.DataAnnotations.ValidationException(
            string.Format(Languages.Strings.IDS_X_value_is_already_used, value));
        }

        _wavelength = value;
        NotifyOfPropertyChange(() => Wavelength);
      }
    }

    public double Attenuation
    {
      get { return _attenuation; }
      set
      {
        if (_attenuation.Equals(value)) return;

        _attenuation = value;
        NotifyOfPropertyChange(() => Attenuation);
      }
    }

    [SchemeEditor.Infrastucture.Persistent]
    public double BackscatterCoefficient
    {
      get { return _backscatterCoefficient; }
      set
      {
        if (_backscatterCoefficient.Equals(value)) return;

        _backscatterCoefficient = value;
        NotifyOfPropertyChange(() => BackscatterCoefficient);
      }
    }

    [SchemeEditor.Infrastucture.Persistent]
    public double RefractiveIndex
    {
      get { return _refractiveIndex; }
      set
      {
        if (_refractiveIndex.Equals(value)) return;

        _refractiveIndex = value;
        NotifyOfPropertyChange(() => RefractiveIndex);
      }
    }

    public static ProtoFiberParameterViewModel Create(double wavelength)
    {
      // Goes through the setter, so out-of-range wavelengths throw; Parent is not set yet, so no
      // duplicate check runs.
      var param = new ProtoFiberParameterViewModel {Wavelength = wavelength};
      // Each default table is consulted separately; e.g. a wavelength found in none of them keeps
      // 0.183, -80 and 1.496.
      if (SchemeEditor.ViewModels.FiberWavelengthParametersViewModel.DefaultWavelengthToAttenuation
        .ContainsKey(param.Wavelength))
      {
        param.Attenuation =
          SchemeEditor.ViewModels.FiberWavelengthParametersViewModel.DefaultWavelengthToAttenuation[
            param.Wavelength];
      }

      if (SchemeEditor.ViewModels.FiberWavelengthParametersViewModel.DefaultWavelengthToBackscatterCoefficient
        .ContainsKey(param.Wavelength))
      {
        param.BackscatterCoefficient =
          SchemeEditor.ViewModels.FiberWavelengthParametersViewModel
            .DefaultWavelengthToBackscatterCoefficient[
              param.Wavelength];
      }

      if (SchemeEditor.ViewModels.FiberWavelengthParametersViewModel.DefaultWavelengthToRefractiveIndex
        .ContainsKey(param.Wavelength))
      {
        param.RefractiveIndex =
          SchemeEditor.ViewModels.FiberWavelengthParametersViewModel.DefaultWavelengthToRefractiveIndex[
            param.Wavelength];
      }

      return param;

    }

    public static List<ApiFiberParam> ToApiFiberParams(IEnumerable<ProtoFiberParameterViewModel> parameters)
    {
      // BackscatterCoefficient maps to the API's BackscatterCoeff field.
      return parameters.Select(param => new ApiFiberParam()
      {
        Wavelength = param.Wavelength,
        Attenuation = param.Attenuation,
        BackscatterCoeff = param.BackscatterCoefficient,
        RefractiveIndex = param.RefractiveIndex
      }).ToList();
    }

    public static List<ProtoFiberParameterViewModel> FromApiFiberParams(List<ApiFiberParam> parameters)
    {
      var toReturn = new List<ProtoFiberParameterViewModel>();
      // A null list gives an empty result; values are assigned through the setters, so a stored
      // wavelength outside the range throws.
      if (parameters == null) return toReturn;

      toReturn.AddRange(parameters.Select(param => new ProtoFiberParameterViewModel
      {
        Wavelength = param.Wavelength,
        Attenuation = param.Attenuation,
        BackscatterCoefficient = param.BackscatterCoeff,
        RefractiveIndex = param.RefractiveIndex
      }));

      return toReturn;
    }
  }
}
