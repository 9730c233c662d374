using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;
using System.Linq;
using Brasazo.SorExaminer.OtdrDataFormat.Structures;

namespace Brasazo.SorExaminer.OtdrDataFormat.IO
{
    /// <summary>   An OTDR data. </summary>
    public class OtdrData
    {
        public const string Corrupted = "Block is corrupted";

        /// <summary>   Gets the list of blocks. </summary>
        ///
        /// <value> The blocks. </value>
        public ReadOnlyCollection<OtdrBlock> Blocks { get; private set; }

        /// <summary>   The blocks backing. </summary>
        private readonly List<OtdrBlock> _blocks;

        /// <summary>   Constructor. </summary>
        /// <param name="blocks">   The blocks. </param>
        public OtdrData(IEnumerable<OtdrBlock> blocks)
        {
            if (blocks == null) throw new ArgumentNullException(nameof(blocks));
            //------------------------------------------------------------------
            _blocks = blocks.ToList();
            Blocks = new ReadOnlyCollection<OtdrBlock>(_blocks);
            //------------------------------------------------------------------
            if(this.TryGetBlock(out FixedParametersBlock fi))
            {
                var f = new IO.FixDistancesContext(fi);
                f.FixRead(_blocks);
            }
        }

        /// <summary>   Gets the block. </summary>
        /// <param name="type"> The type. </param>
        /// <returns>   The block. </returns>
        public object GetBlock(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            //------------------------------------------------------------------
            int i = _blocks.FindIndex(b => b.BlockType == type);
            if (i == -1) return null;
            return _blocks[i].Body;
        }

        /// <summary>   Gets block data. </summary>
        /// <param name="type"> The type. </param>
        /// <returns>   The block data. </returns>

        public OtdrBlock GetBlockData(Type type)
        {
            int i = _blocks.FindIndex(b => b.BlockType == type);
            if (i != -1)
                return _blocks[i];
            else
                return null;
        }

        /// <summary>   Gets a block. </summary>
        /// <typeparam name="T">    Generic type parameter. </typeparam>
        /// <returns>   The block. </returns>
        public T GetBlock<T>()
        {
            int i = _blocks.FindIndex(b => b.BlockType == typeof(T) && b.Body != null);
            if (i != -1) return (T)_blocks[i].Body;
            throw new KeyNotFoundException(typeof(T).FullName);
        }

        /// <summary>   Gets block data. </summary>
        /// <typeparam name="T">    Generic type parameter. </typeparam>
        /// <returns>   The block data. </returns>
        public OtdrBlock GetBlockData<T>()
        {
            int i = _blocks.FindIndex(b => b.BlockType == typeof(T));
            if (i != -1) return _blocks[i];
            throw new KeyNotFoundException(typeof(T).FullName);
        }

        /// <summary>   Gets a block. </summary>
        /// <typeparam name="T">    Generic type parameter. </typeparam>
        /// <param name="defaultValue"> The default value. </param>
        /// <returns>   The block. </returns>

        public T GetBlock<T>(T defaultValue) => TryGetBlock(out T result) ? result : defaultValue;

        /// <summary>   Gets a block with non-default value. </summary>
        /// <typeparam name="T">    Generic type parameter. </typeparam>
        /// <param name="block">    [out] The block. </param>
        /// <returns>   True if it exists, false if it does not exist. </returns>

        public bool TryGetBlock<T>(out T block)
        {
            int i = _blocks.FindIndex(b => b.BlockType == typeof(T) && b.Body != null);
            if (i == -1) block = default(T); else block = (T)_blocks[i].Body;
            return i != -1;
        }

        /// <summary>   Gets the special proprietary block. </summary>
        ///
        /// <param name="id">   The identifier. </param>
        ///
        /// <returns>   The special proprietary block. </returns>
        public SpecialProprietaryBlock GetSpecialProprietaryBlock(string id)
        {
            int i = _blocks.FindIndex(b => b.BlockType == typeof(SpecialProprietaryBlock) && b.Id == id);
            if (i != -1) return (SpecialProprietaryBlock)_blocks[i].Body;
            throw new KeyNotFoundException();
        }

        /// <summary>   An object invariant. </summary>

        [ContractInvariantMethod]
        private void ObjectInvariant()
        {
            Contract.Invariant(Blocks != null);
        }
    }

}
