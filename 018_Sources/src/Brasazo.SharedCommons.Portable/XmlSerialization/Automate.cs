using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Brasazo.SharedCommons.XmlSerialization
{
    /// <summary>
    /// Builds the object graph while XmlSerializer reads: one frame per open element (an object or a "Type.Property"
    /// element). An object is made when its attributes are read (by its ctor property's constructor, its default
    /// constructor, or, having none, the value its owner already holds) and is given to its owner when its element closes:
    /// set to the property, or stored at the next index of the collection it is in.
    /// </summary>
    public class Automate
    {
        private readonly Context _context;
        private readonly List<Frame> _stack = new List<Frame>();
        private object _root;

        public Automate(Context context)
        {
            _context = context;
        }

        public void UnwindTo(int depth)
        {
            while (_stack.Count > depth)
            {
                var frame = _stack[_stack.Count - 1];
                if (frame.Property == null)
                    Give(Materialize(frame), _stack.Count - 2);
                _stack.RemoveAt(_stack.Count - 1);
            }
        }

        public void PushProperty(string name)
        {
            var owner = _stack[_stack.Count - 1];
            Materialize(owner);
            _stack.Add(new Frame { Owner = owner, Property = owner.Type.GetProperty(name.Substring(name.LastIndexOf('.') + 1)) });
        }

        public void PushObject(string alias)
        {
            if (_stack.Count > 0)
                Materialize(_stack[_stack.Count - 1]);
            _stack.Add(new Frame { Type = _context.GetType(alias) });
        }

        public void SetProperty(string name, string value)
        {
            var frame = _stack[_stack.Count - 1];
            var property = frame.Type.GetProperty(name);
            frame.Pending[property] = _context.ConvertFromString(property.PropertyType, value);
        }

        /// <summary>A simple value read as text: set to the open property, or stored in the open collection.</summary>
        public void SetValue(object value)
        {
            var frame = _stack[_stack.Count - 1];
            if (frame.Property != null && value is string && frame.Property.PropertyType != typeof(string))
                value = _context.ConvertFromString(frame.Property.PropertyType, (string)value);
            Give(value, _stack.Count - 1);
        }

        public object GetRoot()
        {
            UnwindTo(0);
            return _root;
        }

        private object Materialize(Frame frame)
        {
            if (frame.Property != null || frame.IsMade)
                return frame.Value;
            var type = frame.Type;
            if (type.Ctor != null)
            {
                var ctorProperty = type.Properties.Single(p => p.IsCtor);
                object argument;
                if (!frame.Pending.TryGetValue(ctorProperty, out argument))
                    argument = ctorProperty.PropertyType.IsValueType ? Activator.CreateInstance(ctorProperty.PropertyType) : null;
                frame.Pending.Remove(ctorProperty);
                frame.Value = type.Ctor.Invoke(new[] { argument });
            }
            else if (type.HasDefaultCtor)
            {
                frame.Value = Activator.CreateInstance(type);
            }
            else
            {
                var parent = _stack[_stack.IndexOf(frame) - 1];
                frame.Value = parent.Property.GetValue(parent.Owner.Value);
            }
            foreach (var pending in frame.Pending)
                pending.Key.SetValue(frame.Value, pending.Value);
            frame.IsMade = true;
            return frame.Value;
        }

        private void Give(object value, int index)
        {
            if (index < 0)
            {
                _root = value;
                return;
            }
            var parent = _stack[index];
            if (parent.Property != null)
            {
                if (parent.Property.CanWrite)
                    parent.Property.SetValue(parent.Owner.Value, value);
                return;
            }
            var list = (IList)Materialize(parent);
            if (parent.ItemCount < list.Count)
                list[parent.ItemCount] = value;
            else
                list.Add(value);
            parent.ItemCount++;
        }

        private sealed class Frame
        {
            public Context.TypeInfo Type;
            public object Value;
            public bool IsMade;
            public int ItemCount;
            public readonly Dictionary<Context.PropInfo, object> Pending = new Dictionary<Context.PropInfo, object>();
            public Frame Owner;
            public Context.PropInfo Property;
        }
    }
}
