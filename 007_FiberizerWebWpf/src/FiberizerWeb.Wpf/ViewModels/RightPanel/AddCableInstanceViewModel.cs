/*
 * Backs a side-panel form for creating a cable instance. Most of its bindable fields write
 * straight through to CableInstanceParameters.CreationParameters. Each validated setter looks up
 * its rule by the text of a property lambda, stores the first failing message in an error map
 * exposed through INotifyDataErrorInfo, and recomputes CanOk from every rule. Name uniqueness is
 * also checked against the data store asynchronously. CableInstanceParameters must be assigned
 * before any bound property is read, and ProtoCable before PrepareResult. InitialName,
 * InitializeAsync and PrepareResult return the same instance so calls can be chained.
 */
using Caliburn.Micro;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.LorvarelService;
using FiberizerWeb.Utils;
using Languages;

namespace FiberizerWeb.ViewModels.RightPanel
{
    public class AddCableInstanceViewModel : OverlapRightPanelViewModel, INotifyDataErrorInfo
    {
        private readonly ProjectToolbarViewModel _projectToolbarViewModel = IoC.Get<ProjectToolbarViewModel>();

        private readonly DataStore _dataStore = IoC.Get<DataStore>();

        /// <summary>
        /// Maps module type ids to their definitions; PrepareResult uses it to expand a cable's
        /// module children into individual fibers.
        /// </summary>
        private readonly Dictionary<Guid, ModuleType> _moduleTypes = IoC.Get<InfrastructureProvider>().Infrastructure.Prototypes.ModuleTypes;

        private CableInstanceParameters _cableInstanceParameters;
        public CableInstanceParameters CableInstanceParameters
        {
            get
            {
                return _cableInstanceParameters;
            }
            // The incoming value is dereferenced without a null check, so it must carry non-null
            // CreationParameters. Name and Creator are not re-notified here because they are not
            // stored in these parameters.
            set
            {
                _cableInstanceParameters = value;

                NotifyOfPropertyChange(() => ContractId);
                NotifyOfPropertyChange(() => ContainerId);
                NotifyOfPropertyChange(() => Customer);
                NotifyOfPropertyChange(() => SerialNumber);
                NotifyOfPropertyChange(() => AdditionalInformation);

                // The stored length is shown multiplied by 1000, and the LengthStr setter divides
                // by 1000 on the way back. For example, a Length of 1.5 is displayed as "1500",
                // and parsing "1500" writes 1.5 back.
                LengthStr = (value.CreationParameters.Length * 1000).ToString(CultureInfo.InvariantCulture);
            }
        }
        
        public ProtoCable ProtoCable
        {
            get;
            set;
        }

        private string _name;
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

                // An empty name skips the uniqueness check and leaves IsNewName unchanged; the
                // empty-name rule reports the error instead. Returning to the name the form was
                // opened with counts as unique without asking the store.
                if (!string.IsNullOrEmpty(Name))
                {
                    if (Name == _initialName)
                    { 
                        IsNewName = true;
                    }
                    else
                    {
                        // Not awaited. The synchronous validation below therefore uses the
                        // IsNewName left by the previous check, and ValidateNameAsync validates
                        // again once the store answers.
                        ValidateNameAsync();
                    }
                }

                ValidateRule(_validationRules[ExpressionToString(() => Name)]);
                UpdateCanOk();

                NotifyOfPropertyChange(() => Name);
            }
        }

        public Guid? CableInstanceFileId
        {
            get;
            set;
        }

        private bool IsNewName { get; set; }

        private string _initialName;
        /// <summary>
        /// Sets the backing fields directly, bypassing the Name setter, so no store lookup or error
        /// entry is made for the starting name. UpdateCanOk still evaluates every rule, including
        /// this name.
        /// </summary>
        public AddCableInstanceViewModel InitialName(string name)
        {
            _initialName = _name = name;
            NotifyOfPropertyChange(() => Name);
            UpdateCanOk();
            return this;
        }

        private async Task ValidateNameAsync()
        {
            // Captures the name being checked so that an answer arriving after the user has typed
            // further can be recognised.
            var name = Name;
            var isNewName = await _dataStore.Current.IsNewCableInstanceFileName(name);
            // A stale answer is dropped. The call started for the newer name will apply its own
            // result.
            if (name != Name)
            {
                return;
            }

            IsNewName = isNewName;

            // Re-runs the name rule and CanOk through the application's dispatcher helper once the
            // await has finished.
            App.Current.DispatcherBeginInvoke(() =>
            {
                ValidateRule(_validationRules[ExpressionToString(() => Name)]);
                UpdateCanOk();
            });
        }

        private string _creator;
        public string Creator
        {
            get { return _creator; }
            set
            {
                if (_creator == value)
                {
                    return;
                }

                _creator = value;

                NotifyOfPropertyChange(() => Creator);
            }
        }

        public string ContractId
        {
            // This getter and those of ContainerId, Customer, SerialNumber and
            // AdditionalInformation throw if CableInstanceParameters has not been set yet.
            get { return CableInstanceParameters.CreationParameters.ContractId; }
            set
            {
                if (CableInstanceParameters.CreationParameters.ContractId == value)
                {
                    return;
                }

                CableInstanceParameters.CreationParameters.ContractId = value;

                ValidateRule(_validationRules[ExpressionToString(() => ContractId)]);
                UpdateCanOk();

                NotifyOfPropertyChange(() => ContractId);
            }
        }

        public string ContainerId
        {
            get { return CableInstanceParameters.CreationParameters.ContainerId; }
            set
            {
                if (CableInstanceParameters.CreationParameters.ContainerId == value)
                {
                    return;
                }

                CableInstanceParameters.CreationParameters.ContainerId = value;

                ValidateRule(_validationRules[ExpressionToString(() => ContainerId)]);
                UpdateCanOk();

                NotifyOfPropertyChange(() => ContainerId);
            }
        }

        public string Customer
        {
            get { return CableInstanceParameters.CreationParameters.Customer; }
            set
            {
                if (CableInstanceParameters.CreationParameters.Customer == value)
                {
                    return;
                }

                CableInstanceParameters.CreationParameters.Customer = value;

                ValidateRule(_validationRules[ExpressionToString(() => Customer)]);
                UpdateCanOk();

                NotifyOfPropertyChange(() => Customer);
            }
        }

        public string SerialNumber
        {
            get { return CableInstanceParameters.CreationParameters.SerialNumber; }
            set
            {
                if (CableInstanceParameters.CreationParameters.SerialNumber == value)
                {
                    return;
                }

                CableInstanceParameters.CreationParameters.SerialNumber = value;

                ValidateRule(_validationRules[ExpressionToString(() => SerialNumber)]);
                UpdateCanOk();

                NotifyOfPropertyChange(() => SerialNumber);
            }
        }

        /// <summary>
        /// Has no validation rule, so edits never affect errors or CanOk.
        /// </summary>
        public string AdditionalInformation
        {
            get { return CableInstanceParameters.CreationParameters.AdditionalInformation; }
            set
            {
                if (CableInstanceParameters.CreationParameters.AdditionalInformation == value)
                {
                    return;
                }

                CableInstanceParameters.CreationParameters.AdditionalInformation = value;

                NotifyOfPropertyChange(() => AdditionalInformation);
            }
        }

        private string _lengthStr;
        public string LengthStr
        {
            get { return _lengthStr; }
            set
            {
                if (value == _lengthStr)
                {
                    return;
                }
                _lengthStr = value;

                // When the text does not parse, Length keeps its previous value while the format
                // error is shown. Negative numbers are still written through; only validation
                // flags them.
                var length = GetLenght();
                if (length != null)
                {
                    CableInstanceParameters.CreationParameters.Length = length.Value / 1000;
                }

                ValidateRule(_validationRules[ExpressionToString(() => LengthStr)]);
                UpdateCanOk();

                NotifyOfPropertyChange(() => LengthStr);
            }
        }

        private double? GetLenght()
        {
            double length;
            // NumberStyles.Float allows a sign, a decimal point and an exponent but no thousands
            // separator. So "1.5e3" gives 1500, while "1,500", an empty string and null all give
            // null.
            if (double.TryParse(LengthStr, NumberStyles.Float, CultureInfo.InvariantCulture, out length))
            {
                return length;
            }
            return null;
        }

        /// <summary>
        /// A null or empty name returns every stored message, as WPF asks for entity-level errors.
        /// An unknown name returns an empty list. Otherwise the list has exactly one message, since
        /// only the first failing rule per property is kept.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (String.IsNullOrEmpty(propertyName))
            {
                return _errors.Values;
            }

            if (!_errors.ContainsKey(propertyName))
            {
                return new List<string>();
            }

            return new List<string>()  { _errors[propertyName] };
        }

        public bool HasErrors
        {
            // True whenever any property currently has a message, whether or not it has been
            // edited.
            get { return _errors.Any(); }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Keyed by property name, holding one message per property.
        /// </summary>
        private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();

        private void AddError<TProperty>(System.Linq.Expressions.Expression<Func<TProperty>> property, string error)
        {
            // Resolves the property name from the lambda, so this entry matches the name WPF
            // passes to GetErrors.
            AddError(GetMemberInfo(property).Name, error);
        }

        private void RemoveError<TProperty>(System.Linq.Expressions.Expression<Func<TProperty>> property)
        {
            RemoveError(GetMemberInfo(property).Name);
        }

        private void AddError(string propertyName, string error)
        {
            // Overwrites any earlier message for the property, and raises ErrorsChanged even when
            // the message is unchanged.
            _errors[propertyName] = error;

            ErrorsChanged.Raise(this, new DataErrorsChangedEventArgs(propertyName));
        }

        private void RemoveError(string propertyName)
        {
            // Raises ErrorsChanged only when an entry was actually removed.
            if (!_errors.ContainsKey(propertyName))
            {
                return;
            }

            _errors.Remove(propertyName);

            ErrorsChanged.Raise(this, new DataErrorsChangedEventArgs(propertyName));
        }

        public List<ReportTagViewModel> ReportTags { get; set; }

        private ReportTagViewModel _selectedReportTag;
        public ReportTagViewModel SelectedReportTag
        {
            get
            {
                return _selectedReportTag;
            }
            set
            {
                if (Equals(value, _selectedReportTag))
                {
                    return;
                }

                _selectedReportTag = value;

                // Stores only the tag's Id in the creation parameters, or null when the selection
                // is cleared.
                CableInstanceParameters.CreationParameters.SelectedReportId = value == null
                    ? (Guid?)null
                    : value.Id;

                NotifyOfPropertyChange(() => SelectedReportTag);
            }
        }

        public AddCableInstanceViewModel()
        {
            // Starts out assuming the name is unused until the store says otherwise.
            IsNewName = true;

            // Rules are keyed by the text of the same property lambdas the setters pass to
            // ExpressionToString, so a setter and its rule must use the same lambda form for the
            // lookup to succeed. Within a rule, order matters because ValidateRule reports only
            // the first match. For length, "" reports empty, "abc" reports invalid format, and
            // "-5" reports negative. When parsing fails, GetLenght() < 0 compares a null and is
            // false, so no negative error is added on top of the format error.
            _validationRules = new Dictionary<string, ValidationRule>
            {
                {
                    ExpressionToString(() => Name), new ValidationRule { Expression = () => Name }
                        .Error(new ErrorDescription { ErrorPredicate = () => String.IsNullOrEmpty(Name), GetMessage = () => Strings.IDS_Cannot_be_empty })
                        .Error(new ErrorDescription { ErrorPredicate = () => !IsNewName, GetMessage = () => string.Format(Strings.IDS_X_name_is_already_used, Name) })
                },
                {
                    ExpressionToString(() => LengthStr), new ValidationRule { Expression = () => LengthStr }
                        .Error(new ErrorDescription { ErrorPredicate = () => String.IsNullOrEmpty(LengthStr), GetMessage = () => Strings.IDS_Cannot_be_empty })
                        .Error(new ErrorDescription { ErrorPredicate = () => GetLenght() == null, GetMessage = () => Strings.IDS_Invalid_Format })
                        .Error(new ErrorDescription { ErrorPredicate = () => GetLenght() < 0, GetMessage = () => Strings.IDS_Cannot_be_negative})
                },
                {
                    ExpressionToString(() => ContractId), new ValidationRule { Expression = () => ContractId }
                        .Error(new ErrorDescription { ErrorPredicate = () => String.IsNullOrEmpty(ContractId), GetMessage = () => Strings.IDS_Cannot_be_empty })
                },
                {
                    ExpressionToString(() => ContainerId), new ValidationRule { Expression = () => ContainerId }
                        .Error(new ErrorDescription { ErrorPredicate = () => String.IsNullOrEmpty(ContainerId), GetMessage = () => Strings.IDS_Cannot_be_empty })
                },
                {
                    ExpressionToString(() => Customer), new ValidationRule { Expression = () => Customer }
                        .Error(new ErrorDescription { ErrorPredicate = () => String.IsNullOrEmpty(Customer), GetMessage = () => Strings.IDS_Cannot_be_empty })
                },
                {
                    ExpressionToString(() => SerialNumber), new ValidationRule { Expression = () => SerialNumber }
                        .Error(new ErrorDescription { ErrorPredicate = () => String.IsNullOrEmpty(SerialNumber), GetMessage = () => Strings.IDS_Cannot_be_empty })
                },
            };
        }

        public async Task<AddCableInstanceViewModel> InitializeAsync()
        {
            // Prefers a creator already stored in the parameters, and otherwise uses the current
            // user of the selected project.
            var userName = CableInstanceParameters.CreationParameters.Creator ?? _projectToolbarViewModel.SelectedProject.Me.UserName;
            if (!String.IsNullOrEmpty(userName))
            {
                var creator = await _dataStore.Current.GetUserFirstNameAndLastName(userName);
                // Falls back to the raw user name when the store returns no first and last name.
                Creator = !String.IsNullOrEmpty(creator) ? creator : userName;
            }

            return this;
        }


        public AddCableInstanceViewModel PrepareResult()
        {
            // For a cable, Children are module type ids, and each fiber of each module gets the
            // key "moduleIndex_fiberIndex". Children of type A (2 fibers) then B give "0_0",
            // "0_1", "1_0" and so on. Otherwise Children are fiber type ids keyed "0", "1", and so
            // on. A module id missing from _moduleTypes makes the dictionary indexer throw.
            var measurementDictionary = ProtoCable.IsCable
                ? ProtoCable.Children.Select((moduleTypeId, i) => new { ModuleId = i, ModuleType = _moduleTypes[moduleTypeId] })
                    .SelectMany(x => x.ModuleType.Fibers.Select((fiber, i) => new { FiberId = x.ModuleId + "_" + i, FiberTypeId = fiber.ProtoFiber.Id }))
                    .ToDictionary(x => x.FiberId, x => new FiberMeasurement { ProtoFiberId = x.FiberTypeId })
                : ProtoCable.Children.Select((fiberTypeId, i) => new { FiberId = i.ToString(CultureInfo.InvariantCulture), FiberTypeId = fiberTypeId })
                    .ToDictionary(x => x.FiberId, x => new FiberMeasurement { ProtoFiberId = x.FiberTypeId });

            // With no earlier measurements, the freshly built empty set is used as is.
            if (CableInstanceParameters.FiberMeasurements == null)
            {
                CableInstanceParameters.FiberMeasurements = measurementDictionary;
            }
            else
            {
                // Pairs existing entries with the new layout by key. Only keys present in both are
                // considered: extra existing entries are kept and new keys are not added. The
                // pairs are collected with ToArray before any entry is modified.
                foreach (var x in CableInstanceParameters.FiberMeasurements.Join(measurementDictionary, first => first.Key, second => second.Key, (first, second) => new { First = first, Second = second })
                    .Where(x => x.First.Value.ProtoFiberId != x.Second.Value.ProtoFiberId)
                    .ToArray())
                {
                    var fiberMeasurement = CableInstanceParameters.FiberMeasurements[x.First.Key];
                    // The fiber type at this position changed, so SOR-derived numbers computed for
                    // the old type are cleared from each of its wavelength measurements.
                    fiberMeasurement.ProtoFiberId = x.Second.Value.ProtoFiberId;

                    if (fiberMeasurement.WavelengthMeasurements != null)
                    {
                        foreach (var measurement in fiberMeasurement.WavelengthMeasurements)
                        {
                            measurement.Value.SorFileDerivedNumbers = null;
                        }
                    }
                }
            }

            return this;
        }

        private readonly Dictionary<string, ValidationRule> _validationRules;

        private void ValidateRule(ValidationRule validationRule)
        {
            // Picks the first failing description in declaration order, and clears the property's
            // error when none fails.
            var errDescr = validationRule.ErrorDescriptions.FirstOrDefault(x => x.ErrorPredicate());
            if (errDescr != null)
            {
                AddError(validationRule.Expression, errDescr.GetMessage());
            }
            else
            {
                RemoveError(validationRule.Expression);
            }
        }

        private void UpdateCanOk()
        {
            // Re-evaluates every rule's predicates directly instead of reading _errors. This means
            // fields never edited, such as an empty ContractId at start, still keep CanOk false.
            CanOk = _validationRules.Values.All(rule => rule.ErrorDescriptions.All(errDescr => !errDescr.ErrorPredicate()));
        }

        private static string ExpressionToString(System.Linq.Expressions.Expression<Func<string>> expression)
        {
            // The lambda's expression text serves only as a dictionary key and is never parsed.
            return expression.ToString();
        }
    }
}
