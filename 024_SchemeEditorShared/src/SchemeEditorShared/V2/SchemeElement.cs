/*
 * Base data contract for scheme elements; the KnownType attributes let a SchemeElement list hold
 * Fiber, Connector and Otdr instances, marked with a type attribute in the XML.
 */
using System;
using System.Runtime.Serialization;

namespace SchemeEditorShared.V2
{
    [DataContract(Namespace = Serialization.Serializer.Namespace)]
    [KnownType(typeof(Fiber))]
    [KnownType(typeof(Connector))]
    [KnownType(typeof(Otdr))]
    public class SchemeElement
    {
        [DataMember(IsRequired = true)]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Guid? OriginalElement { get; set; }
    }
}
