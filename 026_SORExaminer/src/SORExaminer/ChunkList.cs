/*
 * IsReadOnly is false, yet Add, Insert, Remove and RemoveAt throw NotSupportedException. Lookup
 * and copying read through the indexer over the first _count items.
 */
using System;
using System.Collections.Generic;

namespace Brasazo.SorExaminer
{
	// The rest of IList<T>: a ChunkList has the length it was made with, like an array.
	public partial class ChunkList<T>
	{
		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		public int IndexOf( T item )
		{
			// Linear search with T's default equality comparer. Returns the first match, or -1.
			var comparer = EqualityComparer<T>.Default;
			for( int i = 0 ; i < _count ; i++ )
			{
				if( comparer.Equals( this[ i ], item ) )
					return i;
			}

			return -1;
		}

		public bool Contains( T item )
		{
			return IndexOf( item ) >= 0;
		}

		public void CopyTo( T[] array, int arrayIndex )
		{
			// The target needs room for _count items from arrayIndex. Otherwise the array write
			// throws IndexOutOfRangeException after copying part of the items.
			for( int i = 0 ; i < _count ; i++ )
			{
				array[ arrayIndex + i ] = this[ i ];
			}
		}

		public void Add( T item )
		{
			throw new NotSupportedException( );
		}

		public void Insert( int index, T item )
		{
			throw new NotSupportedException( );
		}

		public bool Remove( T item )
		{
			throw new NotSupportedException( );
		}

		public void RemoveAt( int index )
		{
			throw new NotSupportedException( );
		}
	}
}
