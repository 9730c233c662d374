/*
 * Runs a name-entry dialog whose OK button follows validation of the typed name, with errors
 * exposed to WPF bindings through INotifyDataErrorInfo. Each Name change normalizes the text and
 * checks two rule lists: name-changed rules, which disable OK silently, and validation rules,
 * whose first failure becomes the Name error. Rules are added fluently before the dialog is shown.
 * Each rule sets its message inside IsTrueFor, so Validate can read it afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Caliburn.Micro;
using FiberizerWeb.Utils;
using Languages;
using System.ComponentModel;

using System.Linq;
using System.Linq.Expressions;

namespace FiberizerWeb.ViewModels.Dialogs
{
  public class NameActionDialogViewModel : Fiberizer.Common.ScreenDialogViewModel, INotifyDataErrorInfo
  {
    /// <summary>
    /// Holds one message per property name; a new error replaces the old one.
    /// </summary>
    private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();
    private readonly List<INameChangedRule> _nameChangedRules = new List<INameChangedRule>();

    /// <summary>
    /// The length check always runs first, and rules added later run in the order they were added.
    /// </summary>
    private readonly List<INameValidationRule> _nameValidationRules = new List<INameValidationRule>()
    {
      new NameLengthRule(),
    };

    private string _name;

    public string Name
    {
      get { return _name; }
      set
      {
        // Validate runs before the change notification, so CanOk and the errors already match the
        // new text when bindings refresh.
        if (value == _name) return;
        _name = value;
        Validate();
        NotifyOfPropertyChange(() => Name);
      }
    }

    /// <summary>
    /// Added rules are not applied to the current Name until the next Validate call; returns this
    /// for chaining.
    /// </summary>
    public NameActionDialogViewModel AddNameValidationRule(params INameValidationRule[] rules)
    {
      _nameValidationRules.AddRange(rules);
      return this;
    }

    public NameActionDialogViewModel AddNameChangedRule(INameChangedRule rule)
    {
      _nameChangedRules.Add(rule);
      return this;
    }


    public virtual NameActionDialogViewModel Initialize()
    {
      return this;
    }

    public virtual void Validate()
    {
      var normalizedValue = Normalize(_name);

      // Each pass starts from a valid state and clears any old error, so the result reflects only
      // the current name.
      CanOk = true;
      RemoveError(() => Name);

      // Empty names and names rejected by a changed-rule disable OK without showing an error
      // message.
      if (_name == null || string.IsNullOrEmpty(normalizedValue) ||
          _nameChangedRules.Any(rule => rule.IsTrueFor(normalizedValue) == false))
      {
        CanOk = false;
        return;
      }

      // Only the first failing rule is reported; its ErrorMessage is read after IsTrueFor because
      // the rules set it there.
      var brokenRule = _nameValidationRules.FirstOrDefault(rule => rule.IsTrueFor(normalizedValue) == false);
      if (brokenRule != null)
      {
        AddError(() => Name, brokenRule.ErrorMessage);
        CanOk = false;
        return;
      }
    }

    protected override void OnDeactivate(bool close)
    {
      base.OnDeactivate(close);
      // Stores the trimmed form on close; the setter revalidates, or returns early if the text was
      // already normalized.
      Name = Normalize(Name);
    }

    private static string Normalize(string str)
    {
      // Removes leading spaces and trailing dots and spaces, e.g. "  notes. ." becomes "notes";
      // other whitespace is kept.
      if (string.IsNullOrEmpty(str)) return str;

      return str.TrimStart(' ').TrimEnd('.', ' ');
    }

    #region INotifyDataErrorInfo realisation

    public IEnumerable GetErrors(string propertyName)
    {
      // A null or empty property name asks for all errors.
      if (string.IsNullOrEmpty(propertyName)) return _errors.Values;

      if (_errors.ContainsKey(propertyName) == false) return new List<string>();

      return new List<string> {_errors[propertyName]};
    }

    public bool HasErrors
    {
      get { return _errors.Any(); }
    }

    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

    private void AddError<TProperty>(Expression<Func<TProperty>> property, string error)
    {
      AddError(property.GetMemberInfo().Name, error);
    }

    private void RemoveError<TProperty>(Expression<Func<TProperty>> property)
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
      // ErrorsChanged is raised only when an error was actually removed.
      if (_errors.ContainsKey(propertyName) == false) return;
      _errors.Remove(propertyName);
      ErrorsChanged.Raise(this, new DataErrorsChangedEventArgs(propertyName));
    }

    #endregion
  }

  public class NameValidateActionRule : INameValidationRule
  {
    public string ErrorMessage { get; set; }

    public System.Func<string, bool> Predicate
    {
      get;
      set;
    }

    public System.Func<string, string> GetErrorMessageFunc
    {
      get;
      set;
    }

    /// <summary>
    /// On failure the message is built from the rejected name and stored in ErrorMessage for
    /// Validate to read.
    /// </summary>
    public bool IsTrueFor(string name)
    {
      if (Predicate.Invoke(name))
      {
        return true;
      }

      ErrorMessage = GetErrorMessageFunc.Invoke(name);

      return false;
    }
  }

  public class NameChangedFuncRule : INameChangedRule
  {
    public Func<string, bool> Func { get; set; }

    public bool IsTrueFor(string name)
    {
      return Func.Invoke(name);
    }
  }

  public class NameChangedRule : INameChangedRule
  {
    public string OldName { get; set; }

    public bool IsTrueFor(string name)
    {
      // Returns false when the name matches OldName by EqualsOnWindows, so an unchanged name keeps
      // OK disabled.
      return InventoryProj.Common.PCL.Utils.NewCollectionNameAlgoritm.EqualsOnWindows(name, OldName) == false;
    }
  }

  public class NameLengthRule : INameValidationRule
  {
    public string ErrorMessage { get; set; }

    public bool IsTrueFor(string name)
    {
      // Names of 255 characters or more fail, so 254 is the longest accepted.
      if (name.Length >= 255)
      {
        ErrorMessage = string.Format(Strings.IDS_Cannot_exceed, 255);
        return false;
      }

      return true;
    }
  }

  public partial class NameProhibitedOnWindowsRule : INameValidationRule
  {
    private static readonly string[] ProhibitedNames = new[]
    {
      "com1", "com2", "com3", "com4", "com5", "com6", "com7", "com8", "com9",
      "lpt1", "lpt2", "lpt3", "lpt4", "lpt5", "lpt6", "lpt7", "lpt8", "lpt9",
      "con", "nul", "prn"
    };

    public string ErrorMessage { get; set; }
  }

  public partial class NameAlreadyUsedRule : INameValidationRule
  {
    public NameAlreadyUsedRule(List<string> alreadyUsedNames)
    {
      AlreadyUsedNames = alreadyUsedNames;
    }

    public string ErrorMessage { get; set; }
    public List<string> AlreadyUsedNames { get; set; }
  }
}
