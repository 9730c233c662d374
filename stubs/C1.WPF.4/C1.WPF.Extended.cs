// Stands in for ComponentOne C1.WPF.Extended (property grid support): the display attributes 007's property classes wear
// and the type-editor contract 007 LocEnumEditor implements, as data.
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Data;

namespace C1.WPF.Extended
{
    public class DisplayAttribute : Attribute
    {
        public string Name { get; set; }

        public int Order { get; set; }
    }

    public sealed class DisplayFormatAttribute : Attribute
    {
        public string DataFormatString { get; set; }
    }

    // The property of the selected object that a property grid editor edits.
    public class PropertyAttribute
    {
        public string MemberName { get; set; }

        public PropertyInfo PropertyInfo { get; set; }

        public object SelectedObject { get; set; }

        public Binding PropertyBinding { get; set; }
    }

    public interface ITypeEditorControl
    {
        event PropertyChangedEventHandler ValueChanged;

        ITypeEditorControl Create();

        bool Supports(PropertyAttribute property);

        void Attach(PropertyAttribute property);

        void Detach(PropertyAttribute property);
    }
}
