/*
 * Builds the metadata of one block type by reflection: its serialized fields, a factory for its
 * default object and its OnDeserialized methods. Each field is handed its declaring block through
 * Init. Revision numbers filter the fields, so an older block revision works only with the fields
 * it had. GetTransitiveRevision finds the highest revision used by a block and its nested blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Brasazo.SharedCommons.SorSerialization
{
	// A compiled block type: its [Revision] fields in declaration order and its default object (static Default, else a new instance).
	internal sealed class MetaBlock : IMetaBlock, IDefaultValue
	{
		public MetaBlock(Type type)
		{
			if (type == null)
				throw new ArgumentNullException("type");

			ClrBlockType = type;
			var defaultProperty = type.GetProperty("Default", BindingFlags.Public | BindingFlags.Static);
			// The static Default property is read again on each call. If it is absent or returns
			// null, a new instance is made with the parameterless constructor.
			_create = () => defaultProperty?.GetValue(null) ?? Activator.CreateInstance(type);

			_fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
				.OrderBy(f => f.MetadataToken)
				.Select(f => new { f, revision = MemberInfoExtensions.GetCustomAttribute<RevisionAttribute>(f, false) })
				.Where(a => a.revision != null)
				.Select(a => new MetaField(a.f, a.revision))
				.ToList();
			foreach (var field in _fields)
				field.Init(this, this);

			_onDeserialized = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
				.Where(m => m.IsDefined(typeof(OnDeserializedAttribute), false))
				.ToArray();
		}

		public Type ClrBlockType { get; private set; }

		object IDefaultValue.Value { get { return _create(); } }

		public MetaField GetField(string name)
		{
			return _fields.FirstOrDefault(f => f.FieldName == name);
		}

		public IEnumerable<IMetaField> GetFields(int revision)
		{
			return Fields(revision);
		}

		public object GetDefaultObjectShallowCopy()
		{
			return _create();
		}

		public void CallOnDeserializedCallbacks(object block)
		{
			foreach (var method in _onDeserialized)
				method.Invoke(block, new object[] { new StreamingContext() });
		}

		public int GetTransitiveRevision()
		{
			return GetTransitiveRevision(int.MaxValue);
		}

		public int GetTransitiveRevision(int revision)
		{
			// Example: a revision-1 field that holds a block whose own fields reach revision 2
			// gives 2. A block with no fields gives 0.
			return Fields(revision)
				.Select(f => Math.Max(f.Revision, Math.Max(
					f.Block == null ? 0 : f.Block.GetTransitiveRevision(revision),
					f.Array == null || f.Array.BlockItem == null ? 0 : f.Array.BlockItem.GetTransitiveRevision(revision))))
				.DefaultIfEmpty(0)
				.Max();
		}

		// -1 and int.MaxValue take every field
		private IEnumerable<MetaField> Fields(int revision)
		{
			return revision == -1 ? _fields : _fields.Where(f => f.Revision <= revision);
		}

		private readonly List<MetaField> _fields;
		private readonly Func<object> _create;
		private readonly MethodInfo[] _onDeserialized;
	}
}
