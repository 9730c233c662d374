using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using FiberizerWeb.Utils;
using Caliburn.Micro;

namespace FiberizerWeb.ViewModels
{
    public class ValidatableViewModelBase : PropertyChangedBase, INotifyDataErrorInfo
    {
        #region Error reporting

        private readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();

        /// <summary>
        /// Returns a collection of error objects or an empty collection for the given property.
        /// </summary>
        /// <param name="propertyName">The name of the property to get errors from.</param>
        /// <returns>The property errors.</returns>
        /// <remarks>If propertyName is null or empty, then an enumerable with all errors in the class is returned.</remarks>
        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return GetAllErrors();
            }
            else
            {
                return GetPropertyErrors(propertyName);
            }
        }

        /// <summary>
        /// Whether there are errors in the object or not.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                IList<string> allErrors = GetAllErrors();

                return (allErrors.Count > 0);
            }
        }

        /// <summary>
        /// Signals the WPF bindings that the ErrorsChanged event fired.
        /// </summary>
        public event System.EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Marks a property (using an Expression) if a customError exists.
        /// </summary>
        /// <typeparam name="TProperty">The type of the property.</typeparam>
        /// <param name="property">The property to validate.</param>
        /// <param name="error">The error message.</param>
        /// <param name="toAdd">If the message is to be added or removed.</param>
        protected void FlagError<TProperty>(Expression<System.Func<TProperty>> property, string error, bool toAdd)
        {
            FlagError(property.GetMemberInfo().Name, error, toAdd);
        }

        /// <summary>
        /// Marks a property (using using a property name) if a customError exists.
        /// </summary>
        /// <param name="propertyName">The name of the property to validate.</param>
        /// <param name="error">The error message.</param>
        /// <param name="toAdd">If the message is to be added or removed.</param>
        protected void FlagError(string propertyName, string error, bool toAdd)
        {
            if (toAdd)
            {
                AddError(propertyName, error);
            }
            else
            {
                RemoveError(propertyName, error);
            }
        }

        /// <summary>
        /// Adds an error to the specified property (using an Expression).
        /// </summary>
        /// <typeparam name="TProperty">The type of the property.</typeparam>
        /// <param name="property">The property to add the error to.</param>
        /// <param name="error">The error string to add.</param>
        protected void AddError<TProperty>(Expression<System.Func<TProperty>> property, string error)
        {
            AddError(property.GetMemberInfo().Name, error);
        }

        /// <summary>
        /// Adds an error to the specified property (using a property name).
        /// </summary>
        /// <param name="propertyName">The name of the property to add the error to.</param>
        /// <param name="error">The error string to add.</param>
        protected void AddError(string propertyName, string error)
        {
            if (AddIfNotAlreadyAdded(GetPropertyErrors(propertyName), error))
            {
                ErrorsChanged.Raise(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Removes an error to the specified property (using an Expression).
        /// </summary>
        /// <typeparam name="TProperty">The type of the property.</typeparam>
        /// <param name="property">The property to remove the error from.</param>
        /// <param name="error">The error string to remove.</param>
        protected void RemoveError<TProperty>(Expression<System.Func<TProperty>> property, string error)
        {
            RemoveError(property.GetMemberInfo().Name, error);
        }

        /// <summary>
        /// Removes an error from the specified property (using a property name).
        /// </summary>
        /// <param name="propertyName">The name of the property to remove the error from.</param>
        /// <param name="error">The error string to remove.</param>
        protected void RemoveError(string propertyName, string error)
        {
            if (GetPropertyErrors(propertyName).Remove(error))
            {
                ErrorsChanged.Raise(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Clears all errors from the specified property (using an Expression).
        /// </summary>
        /// <typeparam name="TProperty">The type of the property.</typeparam>
        /// <param name="property">The property of which to clear all errors.</param>
        protected void ClearErrors<TProperty>(Expression<System.Func<TProperty>> property)
        {
            ClearErrors(property.GetMemberInfo().Name);
        }

        /// <summary>
        /// Clears all errors from the specified property (using a property name).
        /// </summary>
        /// <param name="propertyName">The name of the property to clear all errors from.</param>
        protected void ClearErrors(string propertyName)
        {
            if (GetPropertyErrors(propertyName).Count > 0)
            {
                _errors.Remove(propertyName);

                ErrorsChanged.Raise(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }

        private List<string> GetPropertyErrors(string propertyName)
        {
            if (!_errors.ContainsKey(propertyName))
            {
                _errors.Add(propertyName, new List<string>());
            }

            return _errors[propertyName];
        }

        private List<string> GetAllErrors()
        {
            return _errors.Values
                .SelectMany(list => list)
                .ToList();
        }

        private static bool AddIfNotAlreadyAdded(List<string> list, string item)
        {
            if (list == null)
                return false;

            if (!list.Contains(item))
            {
                list.Add(item);
                return true;
            }

            return false;
        }
        #endregion
    }
}
