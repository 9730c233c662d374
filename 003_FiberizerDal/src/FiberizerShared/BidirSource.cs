using System;

namespace FiberizerShared
{
    /// <summary>
    /// Two traces of one fibre, from end A and from end B, to pair or to merge into a bidir file named Name.
    /// </summary>
    public class BidirSource
    {
        public string Name { get; set; }

        public Guid ABTraceId { get; set; }

        public Guid BATraceId { get; set; }
    }
}
