using System.Runtime.Serialization;

namespace FiberizerShared
{
    // The detail of a service fault that carries its own message.
    [DataContract]
    public class FiberizerError
    {
        [DataMember]
        public string Message { get; set; }
    }
}
