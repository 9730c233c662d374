/*
 * Carries the Mapper running the current call into activator and mapper delegates; construction
 * rejects null.
 */
using System;

namespace SimpleMapper
{
    public class MappingContext
    {
        internal MappingContext(Mapper mapper)
        {
            if (mapper == null)
                throw new ArgumentNullException();
            Mapper = mapper;
        }

        public Mapper Mapper { get; private set; }
    }
}
