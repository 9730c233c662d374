/*
 * Keeps a name-to-value property bag that round-trips through a flat XML document in which each
 * child of the root element holds one property. ParseXmlString builds a bag from XML, storing text
 * content as strings and any other first child node as an XObject. ToXmlString writes values back
 * as invariant-culture text. GetProperty<T> converts stored strings to the requested type when
 * they are read, so values parsed from XML and values set in code are read the same way.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using System.Xml.Linq;
using Brasazo.SharedCommons.Lists;

namespace FiberizerWeb.DocumentManagement.Nodes {
    public class ParametersDictionary {
        private readonly Dictionary<String, Object> _properties;

        public ParametersDictionary() {
            _properties = new Dictionary<string, object>();
        }

        /// <summary>
        /// Stores the given dictionary reference without copying it, so later SetProperty or
        /// RemoveProperty calls also change the caller's dictionary.
        /// </summary>
        public ParametersDictionary(Dictionary<String, Object> properties) {
            _properties = properties;
        }

        public Brasazo.SharedCommons.Lists.ReadOnlyDictionary<String, Object> Dictionary {
            get { return new ReadOnlyDictionary<string, object>(_properties); }
        }

        public static ParametersDictionary ParseXmlString(String uiParams) {
            var properties = new Dictionary<String, Object>();

            if (String.IsNullOrWhiteSpace(uiParams))
                return new ParametersDictionary();

            var root = XDocument.Parse(uiParams).Root;

            if (root == null) {
                return new ParametersDictionary();
            }

            foreach (var element in root.Elements()) {
                // An empty element or one whose first child is text is stored as its Value string
                // (empty for <a/>). Otherwise the first node itself is kept, so <c><x/></c> stores
                // the <x/> element. If names repeat, the last element wins.
                properties[element.Name.LocalName] = element.FirstNode == null || element.FirstNode is XText ? element.Value : element.FirstNode;
            }
            return new ParametersDictionary(properties);
        }

        public void RemoveProperty(String name) {
            _properties.Remove(name);
        }

        public void SetProperty(String name, Object value) {
            _properties[name] = value;
        }

        public String ToXmlString() {
            // Numbers and colors are written with the invariant culture so that GetProperty<T>
            // parses them back the same way. Any unlisted type throws, which aborts the whole
            // serialization.
            Func<Object, Object> convert = delegate(Object value) {
                if (value == null)
                    return null;

                if (value is Color)
                    return ((Color)value).ToString(CultureInfo.InvariantCulture);
                if (value is Double)
                    return ((Double)value).ToString(CultureInfo.InvariantCulture);
                if (value is XObject)
                    return value;
                if (value is String)
                    return value;
                if (value is Int32)
                    return ((Int32)value).ToString(CultureInfo.InvariantCulture);
                if (value is Boolean)
                    return value;

                throw new NotSupportedException();
            };


           // Each key becomes an element name, so every key must be a valid XML name or XElement
           // throws.
           return new XDocument(new XElement("parameters",
                                             from p in _properties
                                             select new XElement(p.Key, convert(p.Value))
                               ))
                                   .ToString();
        }

        public Object GetProperty(String name) {
            // This can only be null when the bag was constructed from a null dictionary.
            if (_properties == null)
                return null;

            _properties.TryGetValue(name, out Object value);
            return value;
        }

        public T GetProperty<T>(String name, T defaultValue) {
            Object val = GetProperty(name);

            if (val == null)
                return defaultValue;

            String str = val as String;

            // A stored string is parsed into T. For example, "1.5" read as Double gives 1.5 under
            // any current culture. Malformed text throws instead of returning defaultValue.
            if(str != null) {
                if (typeof(T) == typeof(Color))
                    return (T)((Object)ColorFromString.ToColor(str));

                if (typeof(T) == typeof(Double))
                    return (T)((Object)Double.Parse(str, CultureInfo.InvariantCulture));

                if (typeof(T) == typeof(Double?))
                    return (T) ((Object) Double.Parse(str, CultureInfo.InvariantCulture));

                if (typeof(T) == typeof(Boolean?))
                    return (T) ((Object) Boolean.Parse(str));

                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(str);
            }

            // Non-string values are cast directly, so a stored value of another type throws
            // InvalidCastException.
            return (T)val;
        }

        /// <summary>
        /// Returns false only when the name is missing or its value is null. Conversion errors from
        /// GetProperty&lt;T&gt; still propagate.
        /// </summary>
        public Boolean TryGetProperty<T>(String name, out T value)
        {
            var val = GetProperty(name);
            if (val == null)
            {
                value = default(T);
                return false;
            }
            value = GetProperty<T>(name, default(T));
            return true;
        }
    }
}
