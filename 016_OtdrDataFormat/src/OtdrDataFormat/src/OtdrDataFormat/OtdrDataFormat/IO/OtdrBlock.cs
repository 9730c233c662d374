using System;
using Brasazo.SorExaminer.OtdrDataFormat.Structures;

namespace Brasazo.SorExaminer.OtdrDataFormat.IO
{
    /// <summary>   An OTDR block. </summary>

    public sealed class OtdrBlock
    {
        /// <summary>   Gets a value indicating whether this object is special. </summary>
        ///
        /// <value> True if this object is special, false if not. </value>
        public bool IsSpecial { get; private set; }

        /// <summary>   Gets the type of the block. </summary>
        ///
        /// <value> The type of the block. </value>
        public Type BlockType { get; private set; }

        /// <summary>   Gets the identifier. </summary>
        ///
        /// <value> The identifier. </value>
        public string Id => Header == null ? "Map" : Header.BlockId;

        /// <summary>   Gets the revision number. </summary>
        ///
        /// <value> The revision number. </value>
        public int RevisionNumber =>
            (Header != null) ? Header.BlockRevisionNumber :
            (Body != null) ? ((MapBlock)Body).RevisionNumber : -1;

        /// <summary>   Gets or sets information describing the header. </summary>
        ///
        /// <value> Information describing the header. </value>
        public MapInfo Header { get; set; }

        /// <summary>   Gets or sets the body. </summary>
        ///
        /// <value> The body. </value>
        public object Body { get; set; }

        /// <summary>   Gets or sets the hint. </summary>
        ///
        /// <value> The hint. </value>
        public string Hint { get; private set; }

        /// <summary>   Constructor. </summary>
        /// <param name="body"> The body. </param>

        public OtdrBlock(object body)
        {
            if (body == null) throw new ArgumentNullException(nameof(body));
            //------------------------------------------------------------------
            BlockType = body.GetType();
            Body = body;
            //------------------------------------------------------------------
            IsSpecial = BlockType.IsDefined(typeof(SpecialBlockAttribute), false);
            if (BlockType != typeof(MapBlock))
            {
                Header = new MapInfo
                {
                    BlockId = KnownBlocks.GetId(BlockType),
                    BlockRevisionNumber = -1
                };
            }
        }

        /// <summary>   Constructor. </summary>
        /// <param name="blockType">    Type of the block. </param>
        /// <param name="header">       The header. </param>
        /// <param name="body">         The body. </param>
        /// <param name="hint">         The hint. </param>

        internal OtdrBlock(Type blockType, MapInfo header = null, object body = null, string hint = null)
        {
            if (blockType == null) throw new ArgumentNullException(nameof(blockType));
            //------------------------------------------------------------------
            BlockType = blockType;
            Header = header;
            Body = body;
            Hint = hint;
            //------------------------------------------------------------------
            IsSpecial = blockType.IsDefined(typeof(SpecialBlockAttribute), false);
        }

        public override string ToString()
        {
            if (Hint != null) return Id + ", " + Hint;
            return Id ?? BlockType.Name;
        }

        /// <summary>   An object invariant. </summary>

        [System.Diagnostics.Contracts.ContractInvariantMethod]
        private void ObjectInvariant()
        {
        }
    }

}
