/*
 * Raises PropertyChanged by name, or by a lambda such as () => Name whose body must be a plain
 * member access or the cast throws. While a DelayUpdates scope is open, each name is queued once,
 * in first-call order, and the queue is replayed when the returned object is disposed. Nested
 * DelayUpdates calls get a no-op disposable, so only the outermost dispose flushes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using Brasazo.SharedCommons.Miscellanea;

namespace Brasazo.SharedCommons.Mvvm
{
	/// <summary>INotifyPropertyChanged base of the model; DelayUpdates holds the notifications back until it is disposed.</summary>
	public class MyPropertyChangedBase : INotifyPropertyChanged
	{
		private List<string> _delayed;

		public event PropertyChangedEventHandler PropertyChanged;

		public void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
		{
			NotifyOfPropertyChange(((MemberExpression)property.Body).Member.Name);
		}

		public void NotifyOfPropertyChange(string propertyName)
		{
			if (_delayed != null)
			{
				if (!_delayed.Contains(propertyName))
					_delayed.Add(propertyName);
				return;
			}
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public IDisposable DelayUpdates()
		{
			if (_delayed != null)
				return Disposable.GetDisposable(() => { });
			_delayed = new List<string>();
			return Disposable.GetDisposable(() =>
			{
				var names = _delayed;
				// The queue is cleared before the replay, so the replayed names raise the event
				// instead of being queued again.
				_delayed = null;
				names.ForEach(NotifyOfPropertyChange);
			});
		}
	}
}
