/*
 * Edits an enum or nullable-enum property through a C1ComboBox whose items pair each enum field
 * name with a text built by Translate. Attach stores the property, fills the items, then binds
 * SelectedItem through EnumValueConverter. The converter maps the bound enum value to the item
 * with the same name, and maps a chosen item back with Enum.Parse. The converter reads the
 * editor's stored property and items, so LoadValues must run before the binding is set. Detach
 * unhooks the handler, clears the binding and empties the items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using C1.WPF;
using C1.WPF.Extended;
using FiberizerWeb.Shared.Infrastructure;

namespace Brasazo.SorExaminer.DocumentManagement {
	public class LocEnumEditor : C1ComboBox, ITypeEditorControl {
		internal PropertyAttribute _selectedProperty;

		public static Type GetNonNullableType(Type type) {
			// For a type such as int? this returns int; any other type, generic or not, is
			// returned unchanged.
			return IsNullableType(type) ? type.GetGenericArguments()[0] : type;
		}

		public static bool IsNullableType(Type type) {
			return (type != null) && type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(Nullable<>));
		}

		#region Events

		public event System.ComponentModel.PropertyChangedEventHandler ValueChanged;

		#endregion

		public LocEnumEditor() {
			HorizontalContentAlignment = HorizontalAlignment.Left;
		}

		#region ITypeEditor Members
		public ITypeEditorControl Create() {
			return new LocEnumEditor();
		}
		public bool Supports(PropertyAttribute Property) {
			return GetNonNullableType(Property.PropertyInfo.PropertyType).IsEnum;
		}
		public void Attach(PropertyAttribute property) {
			_selectedProperty = property;
			LoadValues();
			DisplayMemberPath = "Value";
			SelectedValuePath = "Key";
			BindEditor(this, SelectedItemProperty, _selectedProperty, new EnumValueConverter(this));
			SelectedItemChanged += OnSelectionChanged;
		}

		public static void BindEditor(FrameworkElement editor, DependencyProperty dp, PropertyAttribute pa, IValueConverter converter) {
			Binding b;
			// A prebuilt binding is used as it is, without the converter passed in; if it has no
			// Source, the editor's DataContext supplies the selected object instead.
			if (pa.PropertyBinding != null) {
				b = pa.PropertyBinding;
				if (pa.PropertyBinding.Source == null)
					editor.DataContext = pa.SelectedObject;
			}
			else {
				b = new Binding(pa.MemberName) {
					Mode = BindingMode.TwoWay,
					NotifyOnValidationError = true,
					ValidatesOnExceptions = true,
					ValidatesOnDataErrors = true,
					ValidatesOnNotifyDataErrors = true,
					Converter = converter,
					Source = pa.SelectedObject
				};
			}
			editor.SetBinding(dp, b);
		}

		public void Detach(PropertyAttribute property) {
			SelectedItemChanged -= OnSelectionChanged;
			BindingOperations.ClearBinding(this, SelectedItemProperty);
			Items.Clear();
		}
		#endregion
		#region Functions
		private void LoadValues() {
			if (IsNullableType(_selectedProperty.PropertyInfo.PropertyType)) {
				// This single-space string is not a key/value pair, so Convert never matches it
				// and the cast in ConvertBack fails on it, which yields null.
				Items.Add(" ");
			}
			var enumType = GetNonNullableType(_selectedProperty.PropertyInfo.PropertyType);
			foreach (var fi in enumType.GetFields()) {
				// An enum's GetFields also returns its instance value__ field, which is a special
				// name and is skipped here, so only the named constants become items.
				if (!fi.IsSpecialName) {
					Items.Add(new KeyValuePair<string,string>(fi.Name, ("IDS_Span_" + fi.Name).Translate()));
				}
			}
		}
		#endregion
		#region Events
		private void OnSelectionChanged(object sender, EventArgs e) {
			OnValueChanged();
		}

		protected void OnValueChanged() {
			if (ValueChanged != null) {
				ValueChanged(this, new System.ComponentModel.PropertyChangedEventArgs(_selectedProperty.MemberName));
			}
		}
		#endregion
		#region EnumValueConverter
		internal class EnumValueConverter : IValueConverter {
			private readonly Type _enumType;
			private readonly LocEnumEditor _enumEditor;
			public EnumValueConverter(LocEnumEditor enumEditor) {
				_enumType = GetNonNullableType(enumEditor._selectedProperty.PropertyInfo.PropertyType);
				_enumEditor = enumEditor;
			}

			public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
				if (value == null)
					return null;
				// Single throws unless exactly one item's key equals value.ToString(), for example
				// when the value is an undefined number such as 99 or a combination that prints as
				// "A, B".
				return _enumEditor.Items.OfType<KeyValuePair<string, string>>().Single(x => x.Key == value.ToString());
			}

			public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
				try {
					var kv = (KeyValuePair<string,string>)value;
					// Parsing ignores case, and any failure, including a value that is not a
					// key/value pair, is turned into null.
					return Enum.Parse(_enumType, kv.Key, true);
				}
				catch {
					return null;
				}
			}
		}
		#endregion
	}
}
