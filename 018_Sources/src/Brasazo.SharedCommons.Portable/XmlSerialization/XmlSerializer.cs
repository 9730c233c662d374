/*
 * Converts object graphs to XAML-like XML and back, leaving type aliases, string conversion and
 * property rules to a Context. Serialize writes each object as an element named by its type alias:
 * simple-typed properties become attributes, complex ones become "Alias.Property" child elements
 * unless marked as content, and the items of an enumerable become child elements. Properties equal
 * to their default value are left out. Deserialize walks the reader's nodes and drives an Automate
 * stack, using element depth, dotted property names, type elements with their attributes, and text
 * values, then returns the stack's root. _stack exists only for the duration of a single
 * Deserialize<T>(XmlReader) call, so two deserializations on one instance must not overlap.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace Brasazo.SharedCommons.XmlSerialization
{
    public class XmlSerializer
    {
        private readonly Context _context;
        private Automate _stack;

        public XmlSerializer(Context context)
        {
            _context = context;
        }

        public string Serialize(object graph)
        {
            var sb = new StringBuilder();
            using (var sw = new StringWriter(sb))
            using (var writer = XmlWriter.Create(sw))
            {
                Serialize(writer, graph);
            }
            return sb.ToString();
        }

        public void Serialize(XmlWriter writer, object graph)
        {
            // Strings are IEnumerable but count as simple, so this test keeps them from being
            // written as character lists.
            if (graph is IEnumerable && !IsSimpleType(graph.GetType()))
            {
                writer.WriteStartElement(_context.GetTypeOf(graph).Alias);
                SerializeInternals(writer, graph);
                foreach (var o in (IEnumerable) graph)
                {
                    Serialize(writer, o);
                }
                writer.WriteEndElement();
            }
            else
            {
                writer.WriteStartElement(_context.GetTypeOf(graph).Alias);
                SerializeInternals(writer, graph);
                // A simple value whose type has no Ctor is written as text content, e.g. an int 42
                // becomes an alias element containing "42".
                if (IsSimpleType(graph.GetType()) && _context.GetTypeOf(graph).Ctor == null)
                {
                    writer.WriteString(_context.ConvertToString(graph));
                }
                writer.WriteEndElement();
            }
        }

        private void SerializeInternals(XmlWriter writer, object graph)
        {
            var type = _context.GetTypeOf(graph);
            foreach (var propInfo in GetProperties(graph, type))
            {
                var value = propInfo.GetValue(graph);

                // The declared property type decides here, so an int property becomes an attribute
                // such as Count="3".
                if (IsSimpleType(propInfo.PropertyType))
                {
                    writer.WriteAttributeString(propInfo.Name, _context.ConvertToString(value));
                }
                else if (IsSimpleType(value.GetType()))
                {
                    // A content property skips the "Alias.Property" wrapper, and an autocreate
                    // property skips the type element, so with both set only the text is written.
                    if (!_context.IsContentProperty(propInfo))
                    {
                        writer.WriteStartElement(type.Alias + "." + propInfo.Name);
                    }
                    if (!_context.IsAutocreate(propInfo))
                    {
                        writer.WriteStartElement(_context.GetTypeOf(value).Alias);
                    }

                    var convertToString = _context.ConvertToString(value);
                    writer.WriteString(convertToString);

                    if (!_context.IsAutocreate(propInfo))
                    {
                        writer.WriteEndElement();
                    }
                    if (!_context.IsContentProperty(propInfo))
                    {
                        writer.WriteEndElement();
                    }
                }
                else if (value is IEnumerable)
                {
                    if (!_context.IsContentProperty(propInfo))
                    {
                        writer.WriteStartElement(type.Alias + "." + propInfo.Name);
                    }
                    if (!_context.IsAutocreate(propInfo))
                    {
                        writer.WriteStartElement(_context.GetTypeOf(value).Alias);
                    }

                    foreach (var o in (IEnumerable) value)
                    {
                        Serialize(writer, o);
                    }

                    if (!_context.IsAutocreate(propInfo))
                    {
                        writer.WriteEndElement();
                    }
                    if (!_context.IsContentProperty(propInfo))
                    {
                        writer.WriteEndElement();
                    }
                }
                else if (_context.IsContentProperty(propInfo))
                {
                    Serialize(writer, value);
                }
                else
                {
                    writer.WriteStartElement(type.Alias + "." + propInfo.Name);
                    Serialize(writer, value);
                    writer.WriteEndElement();
                }
            }
        }

        private System.Collections.Generic.IEnumerable<Context.PropInfo> GetProperties(object graph, Context.TypeInfo type)
        {
            // Keeps readable properties that are not ignored, that are writable or
            // constructor-bound, and whose value differs from DefaultValue, so the reader must
            // rely on defaults for omitted ones.
            return type.Properties
                .Where(propInfo => !_context.IsIgnored(propInfo))
                .Where(propInfo => propInfo.CanRead)
                .Where(propInfo => propInfo.CanWrite || propInfo.IsCtor)
                .Where(propInfo => !Equals(propInfo.GetValue(graph), propInfo.DefaultValue))
                .OrderBy(propInfo => !IsSimpleType(propInfo.PropertyType));
        }

        private bool IsSimpleType(Type type)
        {
            // Nullable<T> is judged by T, so an int? property is also written as an attribute.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                type = Nullable.GetUnderlyingType(type);
            }

            return type == typeof(string) || type.IsPrimitive || _context.HasConverterFor(type);
        }

        public T Deserialize<T>(string xml)
        {
            using (var sr = new StringReader(xml))
            using (var reader = XmlReader.Create(sr))
            {
                return Deserialize<T>(reader);
            }
        }

        public T Deserialize<T>(XmlReader reader)
        {
            // A new stack for each call, cleared in finally even when reading throws.
            _stack = new Automate(_context);
            try
            {
                return (T) Deserialize(reader);
            }
            finally
            {
                _stack = null;
            }
        }

        private object Deserialize(XmlReader reader)
        {
            // Only Text and Element nodes are handled; end tags are skipped, and the element's
            // depth is the only nesting information passed to the stack.
            while (reader.Read())
            {
                // Text reaching this point belongs to elements that were not read ahead below,
                // such as the text of an autocreate property.
                if (reader.NodeType == XmlNodeType.Text)
                {
                    _stack.SetValue(reader.Value);
                }

                if (reader.NodeType == XmlNodeType.Element)
                {
                    _stack.UnwindTo(reader.Depth);

                    // Dotted names match the "Alias.Property" elements that SerializeInternals
                    // writes.
                    if (reader.Name.Contains("."))
                    {
                        _stack.PushProperty(reader.Name);
                    }
                    else
                    {
                        var typeInfo = _context.GetType(reader.Name);
                        // For a simple type without Ctor the reader advances one node and converts
                        // its value, e.g. the "42" text inside an int element.
                        if (IsSimpleType(typeInfo) && typeInfo.Ctor == null)
                        {
                            if (!reader.Read())
                                break;
                            var value = _context.ConvertFromString(typeInfo, reader.Value);
                            _stack.SetValue(value);
                        }
                        else
                        {
                            _stack.PushObject(reader.Name);

                            // Attributes carry the simple properties that were written first on
                            // the element during serialization.
                            while (reader.MoveToNextAttribute())
                            {
                                _stack.SetProperty(reader.Name, reader.Value);
                            }
                        }
                    }
                }
            }

            return _stack.GetRoot();
        }
    }
}
