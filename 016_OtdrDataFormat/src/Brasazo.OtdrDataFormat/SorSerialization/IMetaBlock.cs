/*
 * Contracts for SOR block metadata: a block type's fields by revision, its default object and
 * deserialization callbacks, plus hooks for default values, write fixes and typed cloning.
 */
using System;
using System.Collections.Generic;

namespace Brasazo.SharedCommons.SorSerialization
{
	public interface IMetaBlock
	{
		Type ClrBlockType { get; }
		IEnumerable<IMetaField> GetFields(int revision);
		object GetDefaultObjectShallowCopy();
		void CallOnDeserializedCallbacks(object block);
		int GetTransitiveRevision();
		int GetTransitiveRevision(int revision);
	}

	internal interface IDefaultValue
	{
		object Value { get; }
	}

	public interface IFixer
	{
		object FixWrite(Type fixType, object value);
	}

	public interface ICloneable<out T>
	{
		T Clone();
	}
}
