/*
 * Describes one field of a serializable block by wrapping its FieldInfo and revision attribute,
 * and turns the field's attributes into flags and helper descriptors. The owning MetaBlock builds
 * it and then calls Init. Init records the general attributes and checks the pairing of the
 * field's CLR type with the type it is serialized as against AllowedTypes. It then checks size
 * rules and attaches string, array, block, enum and scale data. Array and scale setup look up
 * sibling fields by name through the owner and set back-references on them: SizeOf on an array's
 * size field, ScaleOf on a scale field. For lookups by name to succeed, those siblings must
 * already be registered in the owner.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Brasazo.OtdrDataFormat.SorSerialization;

namespace Brasazo.SharedCommons.SorSerialization
{
	internal sealed class MetaField : IMetaField
	{
		/// <summary>
		/// Only stores the field and revision; every other property stays unset until Init runs.
		/// </summary>
		public MetaField(FieldInfo field, RevisionAttribute revision)
		{
			if (field == null)
				throw new ArgumentNullException("field");
			if (revision == null)
				throw new ArgumentNullException("revision");

			_field = field;
			_revision = revision;
		}

		/// <summary>
		/// The steps run in a fixed order. SetSpecial must set SerializeAsType before CheckTypes
		/// and the branches use it, and DeclaringMetaBlock must be set before CheckSize and
		/// SetString, whose error messages read its name.
		/// </summary>
		internal void Init(MetaBlock owner, IDefaultValue defaultObject)
		{
			if (owner == null)
				throw new ArgumentNullException("owner");

			// The default is this field's value read from the default object's instance; with no
			// default object it stays null.
			DefaultValue = defaultObject == null ? null : GetValue(defaultObject.Value);
			DeclaringMetaBlock = owner;

			var serializeAsAttr = MemberInfoExtensions.GetCustomAttribute<SerializeAsAttribute>(_field, false);
			if (serializeAsAttr != null)
				serializeAsAttr.Validate();

			SetSpecial(serializeAsAttr);
			CheckTypes();
			CheckSize(serializeAsAttr);

			if (_field.FieldType.IsEnum)
				EnumInfo = CompileEnum(_field.FieldType);

			// Fields of type object are handled as arrays of byte[], and CheckSize leaves their
			// size attribute optional.
			if (SerializeAsType == typeof(string))
				SetString(serializeAsAttr);
			else if(SerializeAsType == typeof(object))
				SetArray(serializeAsAttr, typeof(byte[]));
			else if (SerializeAsType.IsArray)
				SetArray(serializeAsAttr, SerializeAsType);

			// set block if
			else if (SerializeAsType.IsBlock())
			{
				// A block field must be a struct, since reflection-set values on a boxed struct
				// are what the rest of the code expects.
				if (!_field.FieldType.IsValueType)
					throw new LorvarelSerializationException("Block fields can only be of value types: " + _field);
				// A nested block's description comes from StructCompiler, which looks blocks up by
				// type.
				Block = StructCompiler.CompileBlock(_field.FieldType);
			}
			
			// Scale setup runs last and only acts when the field has a ScaleConverter attribute.
			SetScale(owner);
		}

		private void SetSpecial(SerializeAsAttribute serializeAsAttr)
		{
			// set general properties
			Revision = _revision.Revision;
			// Strings in this field use the encoding given by its revision attribute.
			StringsEncoding = _revision.Encoding;

			Expected = MemberInfoExtensions.GetCustomAttribute<ExpectedAttribute>(_field, false);
			// Without SerializeAs, the field is written as its own CLR type.
			SerializeAsType = serializeAsAttr == null ? _field.FieldType : serializeAsAttr.Type;

			var checksumAttr = MemberInfoExtensions.GetCustomAttribute<FileChecksumAttribute>(_field, false);
			IsChecksum = checksumAttr != null;

			IsXmlAttribute = MemberInfoExtensions.GetCustomAttribute<XmlAttributeAttribute>(_field, false) != null;
			IsXmlIgnore = MemberInfoExtensions.GetCustomAttribute<XmlIgnoreAttribute>(_field, false) != null;

			var baseClassAttr = MemberInfoExtensions.GetCustomAttribute<EditorBrowsableAttribute>(_field, false);
			// Only EditorBrowsable with state Never sets this flag; any other state leaves it
			// false.
			IsVirtuallyPrivate = baseClassAttr != null && baseClassAttr.State == EditorBrowsableState.Never;

			var fixAttr = MemberInfoExtensions.GetCustomAttribute<FixAttribute>(_field, false);
			if (fixAttr != null)
				FixType = fixAttr.GetType();
		}

		public IMetaBlock DeclaringMetaBlock { get; private set; }
		public Type ClrFieldType { get { return _field.FieldType; } }
		public Type SerializeAsType { get; private set; }
		public ExpectedAttribute Expected { get; private set; }
		public int Revision { get; private set; }
		public OtdrEncoding StringsEncoding { get; private set; }
		public bool IsChecksum { get; private set; }
		public bool IsXmlAttribute { get; private set; }
		public bool IsXmlIgnore { get; private set; }
		public bool IsVirtuallyPrivate { get; private set; }
		public Type FixType { get; private set; }
		public object DefaultValue { get; private set; }
		public string FieldName { get { return _field.Name; } }

		private void CheckTypes()
		{
			// Collapses enums to Enum, block types to BlockType and arrays of blocks to
			// BlockType[] before the lookup. For example, an enum field serialized as ushort gives
			// (Enum, ushort), which is allowed, while an enum field with no SerializeAs gives
			// (Enum, Enum), which is not in the set and throws.
			Func<Type, Type> typer = t => t.IsEnum ? typeof(Enum) : t.IsBlock() ? typeof(BlockType) : t.IsArray && t.GetElementType().IsBlock() ? typeof(BlockType[]) : t;
			var typePair = Tuple.Create(typer(ClrFieldType), typer(SerializeAsType));
			if (!AllowedTypes.Contains(typePair))
				throw new LorvarelSerializationException(typePair.ToString());
		}

		/// <summary>
		/// Builds an identity pair, for types that are written as themselves.
		/// </summary>
		private static Tuple<Type, Type> K<T>()
		{
			return Tuple.Create(typeof(T), typeof(T));
		}

		private static Tuple<Type, Type> K<TFrom, TTo>()
		{
			return Tuple.Create(typeof(TFrom), typeof(TTo));
		}

		/// <summary>
		/// Scalar types may not carry a size unless it is None, arrays must carry one, and strings
		/// and object pass here unchecked; SetString adds the string rules.
		/// </summary>
		private void CheckSize(SerializeAsAttribute serializeAsAttr)
		{
			if(!SerializeAsType.IsArray && SerializeAsType != typeof(object) && SerializeAsType != typeof(string))
			{
				if (serializeAsAttr == null)
					return;

				if (serializeAsAttr.SizeType == SizeType.None)
					return;

				throw new LorvarelSerializationException(string.Format("Only array and string fields can have size specified. Check up {1}.{0} field [SerializeAs] attribute", _field.Name,
				                                                  DeclaringMetaBlock.ClrBlockType.Name));
			}

			if (!SerializeAsType.IsArray)
				return;

			if (serializeAsAttr == null || serializeAsAttr.SizeType == SizeType.None)
				throw new LorvarelSerializationException(string.Format("Array field {1}.{0} has no size specified.\nTry [SerializeAs(..., FixedSize = 10)] attribute.", _field.Name, DeclaringMetaBlock.ClrBlockType.Name));

			return;
		}

		public IArrayData Array { get; private set; }

		public ISizeOfData SizeOf { get; private set; }

		/// <summary>
		/// Auto, Fixed and FieldRef each build matching ArrayData; SizeType.None matches no case
		/// and leaves Array null.
		/// </summary>
		private void SetArray(SerializeAsAttribute serializeAsAttr, Type serializeAsType)
		{
			switch (serializeAsAttr.SizeType)
			{
				case SizeType.Auto:
					Array = ArrayData.CreateAuto(this, serializeAsType);
					break;
				case SizeType.Fixed:
					Array = ArrayData.CreateFixedSize(this, serializeAsType, serializeAsAttr.FixedSize);
					break;
				case SizeType.FieldRef:
					// The size field is looked up by name among the owner's fields, so it must
					// already be registered in the owner when this runs.
					var field = (MetaField)((MetaBlock)DeclaringMetaBlock).GetField(serializeAsAttr.SizeFieldName);
					if(field == null)
						throw new LorvarelSerializationException(string.Format("Block {1} has no field {2} that is referenced as size field for the field {0}", _field.Name, DeclaringMetaBlock.ClrBlockType.Name,
						                                                  serializeAsAttr.SizeFieldName));
					Array = ArrayData.CreateFieldRef(this, serializeAsType, field);
					// SizePlusOne is read from the size field itself, not from the array field.
					bool isSizePlusOne = MemberInfoExtensions.GetCustomAttribute<SizePlusOneAttribute>(field._field, false) != null;
					// This back-reference lets the size field's value be derived from this array's
					// length when the block is written.
					field.SizeOf = new SizeOfData(this, isSizePlusOne);
					break;
			}
		}

		private void SetString(SerializeAsAttribute serializeAsAttr)
		{
			// Stays 0 when there is no attribute or its SizeType is None; only Fixed gives a
			// nonzero size.
			int fixedSize = 0;
			if (serializeAsAttr != null)
			{
				switch (serializeAsAttr.SizeType)
				{
					case SizeType.Fixed:
						fixedSize = serializeAsAttr.FixedSize;
						break;
					case SizeType.FieldRef:
						throw new LorvarelSerializationException(string.Format("String fields can't have size serialized to the separate field. ({1}.{0})", _field.Name, DeclaringMetaBlock.ClrBlockType.Name));
					case SizeType.Auto:
						throw new LorvarelSerializationException(string.Format("String fields can't have automatically inferred size ({1}.{0})", _field.Name, DeclaringMetaBlock.ClrBlockType.Name));
				}
			}
			
			StringInfo = new StringData(fixedSize);
		}

		public IStringData StringInfo { get; private set; }

		private void SetScale(MetaBlock owner)
		{
			var converterAttribute = MemberInfoExtensions.GetCustomAttribute<ScaleConverterAttribute>(_field, false);
			if (converterAttribute == null)
				return;

			// If the attribute names a scale field, that field is linked back through ScaleOf; a
			// name that matches no field leaves only the fixed factor.
			var scaleField = converterAttribute.ScaleFieldName == null ? null : (MetaField)owner.GetField(converterAttribute.ScaleFieldName);
			if (scaleField != null)
				scaleField.ScaleOf = this;

			Scale = new ScaleData(converterAttribute.Scale, converterAttribute.Rounding, scaleField);
		}

		public IMetaField ScaleOf { get; private set; }
		public IScaleData Scale { get; private set; }

		public IMetaBlock Block { get; private set; }

		public IEnumDescriptor EnumInfo { get; private set; }

		/// <summary>
		/// Descriptors come from the CompiledEnums DicCache, whose factory builds an EnumDescriptor
		/// from the type.
		/// </summary>
		internal static EnumDescriptor CompileEnum(Type enumType)
		{
			return CompiledEnums.Get(enumType);
		}

		#region value access

		/// <summary>
		/// Reflection on a boxed struct: the caller must pass the same boxed object and read it
		/// back for the change to be seen.
		/// </summary>
		public void SetValue(object block, object value)
		{
			_field.SetValue(block, value);
		}

		public object GetValue(object block)
		{
			return _field.GetValue(block);
		}

		#endregion

		public override string ToString()
		{
			return _field.Name;
		}

		// Readonly fields
		private readonly FieldInfo _field;
		private readonly RevisionAttribute _revision;

		// Class representing a compiled enum type
		internal class EnumDescriptor : IEnumDescriptor
		{
			public EnumDescriptor(Type type)
			{
				_type = type;
				// Only static fields are enum members; the instance field holding the underlying
				// value is excluded. The label comes from LabelAttribute or, without one, from the
				// member name, and matching is case-sensitive unless the attribute turns it off.
				var fields = type.GetFields().Where(f => f.IsStatic).Select(f => new
				                                                                 	{
				                                                                 		f,
				                                                                 		label = MemberInfoExtensions.GetCustomAttribute<LabelAttribute>(f, false)
				                                                                 	}).Select(a => new Field
				                                                                 	               	{
				                                                                 	               		Label = a.label == null ? a.f.Name : a.label.Value,
				                                                                 	               		CaseSensitive = a.label == null || a.label.CaseSensitive,
				                                                                 	               		Value = a.f.GetValue(null)
				                                                                 	               	});
				_fields = new List<Field>(fields).AsReadOnly();
			}

			/// <summary>
			/// Linear search by value equality; a value matching no declared member, such as a
			/// combination of flags, throws.
			/// </summary>
			public string GetLabel(object enumValue)
			{
				foreach (var field in _fields)
					if (Equals(field.Value, enumValue))
						return field.Label;

				throw new LorvarelSerializationException(String.Format("Expected enum value of type: {0}, actual value is: {1}",
				                                                  _type,
				                                                  enumValue));
			}

			/// <summary>
			/// Returns the first member whose label matches under that member's own case rule, or
			/// null when none matches.
			/// </summary>
			public object GetValue(string enumLabel)
			{
				return _fields
					.Where(field => string.Compare(enumLabel, field.Label, field.CaseSensitive
					                                                      	? StringComparison.Ordinal
					                                                      	: StringComparison.OrdinalIgnoreCase) == 0)
					.Select(field => field.Value)
					.FirstOrDefault();
			}

			/// <summary>
			/// Unlike the label lookup, this accepts any integer, including one matching no
			/// declared member.
			/// </summary>
			public object GetValue(int value)
			{
				return Enum.ToObject(_type, value);
			}

			private readonly Type _type;
			private readonly ReadOnlyCollection<Field> _fields;

			private struct Field
			{
				public string Label;
				public object Value;
				public bool CaseSensitive;
			}
		}

		#region Helper structures

		/// <summary>
		/// Marker type that CheckTypes uses in place of every block type, so one entry in
		/// AllowedTypes covers all blocks.
		/// </summary>
		private class BlockType
		{
		}

		private class ArrayData : IArrayData
		{
			private readonly MetaField _owner;
			public SizeType SizeType { get; private set; }
			public int FixedSize { get; private set; }
			public IMetaField SizeField { get; private set; }
			public IMetaBlock BlockItem { get; private set; }
			public Type ItemType { get; private set; }

			private ArrayData(MetaField owner, Type arrayType)
			{
				_owner = owner;
				ItemType = arrayType.GetElementType();
				// Element descriptors are compiled only for arrays of blocks; for object fields
				// the array type is byte[], so the item type is byte.
				BlockItem = ItemType != null && ItemType.IsBlock() ? StructCompiler.CompileBlock(ItemType) : null;
			}

			public static ArrayData CreateFixedSize(MetaField owner, Type arrayType, int size)
			{
				return new ArrayData(owner, arrayType) { FixedSize = size, SizeType = SizeType.Fixed };
			}

			public static ArrayData CreateFieldRef(MetaField owner, Type arrayType, MetaField referencedField)
			{
				return new ArrayData(owner, arrayType) {SizeField = referencedField, SizeType = SizeType.FieldRef};
			}

			public static ArrayData CreateAuto(MetaField owner, Type arrayType)
			{
				return new ArrayData(owner, arrayType) {SizeType = SizeType.Auto};
			}

			/// <summary>
			/// Sums the sizes StructUtils.SizeOf gives, in the given revision, for the fields that
			/// SkipTillAfter yields after this array field, using UTF8 for string sizes.
			/// </summary>
			public int FixedSizeOfBlockAfter(int revision)
			{
				return _owner.DeclaringMetaBlock.GetFields(revision).SkipTillAfter(_owner)
					.Sum(f => StructUtils.SizeOf(f, revision, Encoding.UTF8));
			}
		}

		private class SizeOfData : ISizeOfData
		{
			public bool IsSizePlusOne { get; private set; }
			public IMetaField IsSizeOf { get; private set; }

			public SizeOfData(MetaField isSizeOf, bool isSizePlusOne)
			{
				IsSizeOf = isSizeOf;
				IsSizePlusOne = isSizePlusOne;
			}

			/// <summary>
			/// A null array counts as length 0; with SizePlusOne the result is one more, so 5
			/// elements give 6 and null gives 1.
			/// </summary>
			public int GetArraySize(object block)
			{
				var array = (System.Array)IsSizeOf.GetValue(block);
				var size = array == null ? 0 : array.Length;
				return IsSizePlusOne ? size + 1 : size;
			}
		}

		private class StringData : IStringData
		{
			public int FixedSize { get; private set; }

			public StringData(int fixedSize)
			{
				FixedSize = fixedSize;
			}
		}

		/// <summary>
		/// Pairs a constant factor and rounding method with an optional field that supplies the
		/// factor per instance.
		/// </summary>
		private class ScaleData : IScaleData
		{
			public double FixedFactor { get; private set; }
			public RoundingMethod Rounding { get; private set; }
			public IMetaField FactorField { get; private set; }

			public ScaleData(double factor, RoundingMethod rounding, MetaField dynamicScale)
			{
				FixedFactor = factor;
				Rounding = rounding;
				FactorField = dynamicScale;
			}
		}

		#endregion

		/// <summary>
		/// Checked by CheckTypes after enums and blocks are collapsed; any pair not listed here is
		/// rejected when the field is compiled.
		/// </summary>
		private static readonly HashSet<Tuple<Type, Type>> AllowedTypes = new HashSet<Tuple<Type, Type>>
		                                                                 	{
		                                                                 		// the pairs of types (FieldClrType, SerializeAsType) that marshaller knows how to handle
		                                                                 		// source type, marshal as type
		                                                                 		K<object>(), // object must be serialized as byte[], but the declared Marshalled type is object result type is byte[]
		                                                                 		
		                                                                 		// no matching needed
		                                                                 		K<byte>(),
		                                                                 		K<byte[]>(),
		                                                                 		K<int>(),
		                                                                 		K<int[]>(),
		                                                                 		K<short>(),
		                                                                 		K<short[]>(),
		                                                                 		K<ushort>(),
		                                                                 		K<ushort[]>(),
		                                                                 		K<double>(),
		                                                                 		K<double[]>(),
																 			K<string>(),
																 			K<string[]>(),
																 			K<BlockType>(),
		                                                                 		K<BlockType[]>(),

		                                                                 		// simple matching
		                                                                 		K<int, byte>(),
		                                                                 		K<int, short>(),
		                                                                 		K<int, ushort>(),
		                                                                 		K<int, uint>(),
		                                                                 		K<long, uint>(),
		                                                                 		K<bool, int>(),
		                                                                 		K<bool, uint>(),
		                                                                 		K<bool, short>(),
		                                                                 		K<bool, ushort>(),
		                                                                 		K<bool, byte>(),
		                                                                 		K<double, int>(),
		                                                                 		K<double, short>(),
		                                                                 		K<double, ushort>(),

		                                                                 		// enum serializations
		                                                                 		K<Enum, string>(),
		                                                                 		K<Enum, int>(),
		                                                                 		K<Enum, short>(),
		                                                                 		K<Enum, ushort>(),
		                                                                 		
		                                                                 		// arrays serializations
		                                                                 		K<int[], short[]>(),
		                                                                 		K<int[], ushort[]>(),
		                                                                 		K<int[], byte[]>(),
		                                                                 		K<short[], byte[]>(),
		                                                                 		K<ushort[], byte[]>(),
		                                                                 		K<double[], int[]>(),
		                                                                 		K<double[], short[]>(),
		                                                                 		K<double[], ushort[]>(),
		                                                                 	};

		/// <summary>
		/// Enum descriptors built on demand by CompileEnum.
		/// </summary>
		private static readonly DicCache<Type, EnumDescriptor> CompiledEnums = new DicCache<Type, EnumDescriptor>(t => new EnumDescriptor(t));
	}
}
