/*
 * Describes one serialized field of a block. It gives the field's CLR and on-disk types and its
 * string encoding. It also holds the array, size, string, scale, nested-block and enum data that
 * shape how the field is read and written. SetValue and GetValue reach the field on a block
 * object.
 */
using System;

namespace Brasazo.SharedCommons.SorSerialization
{
	public interface IMetaField
	{
		IMetaBlock DeclaringMetaBlock { get; }
		Type ClrFieldType { get; }
		Type SerializeAsType { get; }
		ExpectedAttribute Expected { get; }
		OtdrEncoding StringsEncoding { get; }
		bool IsChecksum { get; }
		Type FixType { get; }
		object DefaultValue { get; }
		string FieldName { get; }
		IArrayData Array { get; }
		ISizeOfData SizeOf { get; }
		IStringData StringInfo { get; }
		IMetaField ScaleOf { get; }
		IScaleData Scale { get; }
		IMetaBlock Block { get; }
		IEnumDescriptor EnumInfo { get; }
		void SetValue(object block, object value);
		object GetValue(object block);
	}

	public interface IArrayData
	{
		SizeType SizeType { get; }
		int FixedSize { get; }
		IMetaField SizeField { get; }
		IMetaBlock BlockItem { get; }
		Type ItemType { get; }
		int FixedSizeOfBlockAfter(int revision);
	}

	public interface ISizeOfData
	{
		/// <summary>
		/// Mirrors SizePlusOneAttribute: the size field counts one more than the array's items.
		/// </summary>
		bool IsSizePlusOne { get; }
		int GetArraySize(object block);
	}

	public interface IStringData
	{
		int FixedSize { get; }
	}

	public interface IScaleData
	{
		double FixedFactor { get; }
		RoundingMethod Rounding { get; }
		IMetaField FactorField { get; }
	}

	public interface IEnumDescriptor
	{
		string GetLabel(object enumValue);
		object GetValue(string enumLabel);
		object GetValue(int value);
	}
}
