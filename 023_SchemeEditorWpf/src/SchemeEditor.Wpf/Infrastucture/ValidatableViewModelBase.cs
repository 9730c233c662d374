namespace SchemeEditor.Infrastucture
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Linq.Expressions;
    using Caliburn.Micro;

    public class ValidatableViewModelBase : PropertyChangedBase, INotifyDataErrorInfo
    {
        /// <summary>
        /// Lists are created on first lookup of a property, so keys can exist with empty lists;
        /// HasErrors therefore counts messages, not keys.
        /// </summary>
        private readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();
        private bool _hasErrors;

        /// <summary>
        /// A null or empty name returns a snapshot of messages for all properties; otherwise the
        /// property's live list is returned, created empty if absent.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return GetAllErrors();
            }

            return GetPropertyErrors(propertyName);
        }

        public bool HasErrors
        {
            get { return _hasErrors; }
            set
            {
                if (_hasErrors == value)
                {
                    return;
                }

                _hasErrors = value;
                NotifyOfPropertyChange(() => HasErrors);
            }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        protected void FlagError<TProperty>(Expression<Func<TProperty>> property, string error, bool toAdd)
        {
            FlagError(property.GetMemberInfo().Name, error, toAdd);
        }

        /// <summary>
        /// Lets a condition drive the error: toAdd true adds the message and false removes it, e.g.
        /// FlagError(name, message, value &lt; 0).
        /// </summary>
        protected void FlagError(string propertyName, string error, bool toAdd)
        {
            if (toAdd)
            {
                AddError(propertyName, error);
                return;
            }

            RemoveError(propertyName, error);
        }

        protected void AddError<TProperty>(Expression<Func<TProperty>> property, string error)
        {
            AddError(property.GetMemberInfo().Name, error);
        }

        /// <summary>
        /// A message already present is ignored, so adding the same one twice notifies once.
        /// </summary>
        protected void AddError(string propertyName, string error)
        {
            if (AddIfNotAlreadyAdded(GetPropertyErrors(propertyName), error))
            {
                NotifyErrorsChanged(propertyName);
            }
        }

        protected void RemoveError<TProperty>(Expression<Func<TProperty>> property, string error)
        {
            RemoveError(property.GetMemberInfo().Name, error);
        }

        protected void RemoveError(string propertyName, string error)
        {
            if (GetPropertyErrors(propertyName).Remove(error))
            {
                NotifyErrorsChanged(propertyName);
            }
        }

        protected void ClearErrors<TProperty>(Expression<Func<TProperty>> property)
        {
            ClearErrors(property.GetMemberInfo().Name);
        }

        /// <summary>
        /// Drops the whole entry, but notifies only when it held messages.
        /// </summary>
        protected void ClearErrors(string propertyName)
        {
            if (GetPropertyErrors(propertyName).Count != 0)
            {
                _errors.Remove(propertyName);
                NotifyErrorsChanged(propertyName);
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
            return _errors.Values.SelectMany(list => list).ToList();
        }

        private static bool AddIfNotAlreadyAdded(List<string> list, string item)
        {
            if (list == null || list.Contains(item))
            {
                return false;
            }

            list.Add(item);
            return true;
        }

        /// <summary>
        /// HasErrors is updated before the event is raised, so handlers already see the new state.
        /// </summary>
        private void NotifyErrorsChanged(string propertyName)
        {
            HasErrors = GetAllErrors().Count != 0;
            EventHandlerExtensions.Raise(ErrorsChanged, this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
