/*
 * Returns the MetaBlock description for a block type from the CompiledBlocks DicCache, whose
 * factory constructs a MetaBlock from that type; both overloads share the same lookup.
 */
using System;
using System.Diagnostics;

namespace Brasazo.SharedCommons.SorSerialization
{
	[DebuggerStepThrough]
	internal static class StructCompiler
	{
		public static IMetaBlock CompileBlock(Type type)
		{
			return CompiledBlocks.Get(type);
		}

		public static IMetaBlock CompileBlock<T>()
		{
			return CompiledBlocks.Get(typeof(T));
		}

		// Cache of block descriptions
		private static readonly DicCache<Type, MetaBlock> CompiledBlocks = new DicCache<Type, MetaBlock>(type => new MetaBlock(type));
	}
}
