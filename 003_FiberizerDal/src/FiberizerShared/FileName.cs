/*
 * Pairs the id of a file with its name.
 */
using System;

namespace FiberizerShared
{
    public class FileName
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}
