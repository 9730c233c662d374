/*
 * Data-contract container that serializes a network Graph together with a Prototypes set.
 */
using System.Runtime.Serialization;

namespace FiberizerWeb.Site.Services
{
    [DataContract]
    public class Infrastructure
    {
        [DataMember]
        public Graph Graph { get; set; }
        [DataMember]
        public Prototypes Prototypes { get; set; }
    }
}
