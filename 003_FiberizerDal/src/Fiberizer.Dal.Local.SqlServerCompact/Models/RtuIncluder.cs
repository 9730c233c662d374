/*
 * Holds two flags that choose whether ports and connections are included with an Rtu.
 */
namespace Fiberizer.Dal.Models
{
    public class RtuIncluder
    {
        public bool Ports;
        public bool Connections;
    }
}
