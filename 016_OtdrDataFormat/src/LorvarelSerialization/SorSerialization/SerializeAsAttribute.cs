/*
 * Field attribute that names a type to serialize a field as, and offers three ways to give its
 * size, reported by SizeType and checked by Validate.
 */
using System;

namespace Brasazo.SharedCommons.SorSerialization
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeAsAttribute : Attribute
    {
        public Type Type { get; private set; }
        
        public string SizeFieldName { get; set; }
        
        public int FixedSize { get; set; }
        
        public bool AutoInferSize { get; set; }

        public SerializeAsAttribute(Type serializeAsType)
        {
            Type = serializeAsType;
        }

        /// <summary>
        /// Checks run in order, so the first one set wins: AutoInferSize gives Auto, then a
        /// non-null SizeFieldName, then FixedSize above zero; for example, FixedSize 0 alone yields
        /// None.
        /// </summary>
        public SizeType SizeType
        {
            get
            {
                if (AutoInferSize)
                    return SizeType.Auto;
                if (SizeFieldName != null)
                    return SizeType.FieldRef;
                if (FixedSize > 0)
                    return SizeType.Fixed;
                return SizeType.None;
            }
        }

        /// <summary>
        /// Throws only when two or more size options are set; none set passes, and FixedSize of
        /// zero or less counts as unset.
        /// </summary>
        internal void Validate()
        {
            var counter = 0;
            if (AutoInferSize)
                counter++;
            if (FixedSize > 0)
                counter++;
            if (SizeFieldName != null)
                counter++;
            if (counter > 1)
                throw new LorvarelSerializationException("With [SerializeAs] attribute you can only set one of {SizeFieldName, FixedSize, and AutoInferSize) properties");
        }

        private void ObjectInvariant()
        {
        }
    }
}
