/*
 * Stores a fixed-length sequence of T in a jagged array of chunks, so that no single array grows
 * past a size set by the element type, and enumerates it by index. The constructor allocates every
 * chunk up front from the requested length. The indexer turns a flat index into a chunk and an
 * offset. ChunkListEnumerator walks indices 0 to Count−1 through that indexer.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Brasazo.SorExaminer
{
	public partial class ChunkList<T> : IList<T>
	{
		static ChunkList( )
		{
			ChunkSize = 4096;
			// GetSize supplies the element size. For a 16-byte element this gives 5000 elements
			// per chunk, about 80000 bytes, which stays under the 85000-byte large object heap
			// threshold.
			ChunkSize = 80000 / GetSize<T>( );
		}

		public ChunkList( int length )
		{

			_count = length;
			// The list gets whole chunks plus one shorter chunk for any leftover. With ChunkSize
			// 5000 and length 12000 there are two chunks of 5000 and one of 2000, and a length of
			// 0 allocates no chunks.
			int moduler = length / ChunkSize;
			int remainder = length % ChunkSize == 0 ? 0 : 1;
			int chunksCount = moduler + remainder;
			_chunks = new T[ chunksCount ][ ];
			for( int i = 0 ; i < moduler ; i++ )
			{
				_chunks[ i ] = new T[ ChunkSize ];
			}

			if( remainder != 0 )
			{
				_chunks[ chunksCount - 1 ] = new T[ length % ChunkSize ];
			}
		}

		public static int GetSize<T>( )
		{
			System.Type type = typeof( T );

			int size = type.IsValueType ? ( type.IsGenericType ? Marshal.SizeOf<T>( default( T ) ) : Marshal.SizeOf( type ) ) : System.IntPtr.Size;

			return size;
		}

		public void Clear( )
		{
			_count = 0;

		}

		private static readonly int ChunkSize;
		private int _count;
		private readonly T[][] _chunks;

		public int Count
		{
			get
			{
				return _count;
			}
		}

		public T this[ int index ]
		{
			get
			{
				// With ChunkSize 5000, index 7003 reads chunk 1 at offset 2003. No check is made
				// against Count, so only the chunk arrays' own bounds limit the index.
				int moduler = index / ChunkSize;
				int remainder = index % ChunkSize;
				return _chunks[ moduler ][ remainder ];
			}
			set
			{
				int moduler = index / ChunkSize;
				int remainder = index % ChunkSize;
				_chunks[ moduler ][ remainder ] = value;
			}
		}

		IEnumerator IEnumerable.GetEnumerator( )
		{
			return new ChunkListEnumerator<T>( this );
		}

		public IEnumerator<T> GetEnumerator( )
		{
			return new ChunkListEnumerator<T>( this );
		}
	}

	public class ChunkListEnumerator<T> : IEnumerator<T>
	{
		public ChunkListEnumerator( ChunkList<T> source )
		{
			_source = source;
			_current = default( T );
			// Count is captured once, so the walk covers the length seen when the enumerator was
			// created.
			_count = source.Count;
			_index = -1;
		}

		public void Dispose( )
		{
		}

		public bool MoveNext( )
		{
			if( ++_index >= _count )
				return false;

			_current = _source[ _index ];

			return true;
		}

		public void Reset( )
		{
			_index = -1;
		}

		public T Current
		{
			get
			{
				return _current;
			}
		}

		object IEnumerator.Current
		{
			get
			{
				return Current;
			}
		}
		private readonly ChunkList<T> _source;
		private T _current;
		private readonly int _count;
		private int _index;
	}
}
