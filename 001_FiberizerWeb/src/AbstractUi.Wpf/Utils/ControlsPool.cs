using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Brasazo.SharedCommons.Miscellanea;

namespace FiberizerWeb.AbstractUi.Utils
{
	/// <summary>
	///   Reuses the controls of a panel from one drawing to the next: a generation hands out the controls
	///   by <see cref="Take{T}"/> (adding new ones when none is left) and removes those it didn't hand out when it ends.
	/// </summary>
	public class ControlsPool
	{
		private readonly UIElementCollection _children;
		private readonly HashSet<UIElement> _taken = new();

		public ControlsPool(UIElementCollection children)
		{
			_children = children;
		}

		public IDisposable StartGeneration()
		{
			_taken.Clear();
			return Disposable.GetDisposable(() =>
			{
				for (var i = _children.Count - 1; i >= 0; i--)
				{
					if (!_taken.Contains(_children[i]))
					{
						_children.RemoveAt(i);
					}
				}
			});
		}

		public T Take<T>() where T : UIElement, new()
		{
			var control = _children.OfType<T>().FirstOrDefault(c => !_taken.Contains(c));
			if (control == null)
			{
				control = new T();
				_children.Add(control);
			}
			_taken.Add(control);
			return control;
		}
	}
}
