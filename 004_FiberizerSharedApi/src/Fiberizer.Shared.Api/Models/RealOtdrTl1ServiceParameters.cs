/*
 * TL1 service settings: a trace server endpoint, device connection parameters and an
 * LMAX-to-resolutions map. The nested types give readable string forms, and CommandParameters
 * gives value equality.
 */
using System.Collections.Generic;

namespace Fiberizer.Common
{
    public class RealOtdrTl1ServiceParameters
    {
        public class ServerParameters
        {
            public string Address { get; set; }
            public int Port { get; set; }

            public override string ToString()
            {
                // Address "h" and Port 7 give "h!7".
                return Address + "!" + Port;
            }
        }

        public enum ConnTypes
        {
            COM,
            TCP,
            USB,
            ASN,
            /// <summary>
            /// Ethernet is an alias with the same value as TCP, so the two compare equal.
            /// </summary>
            Ethernet = TCP,
        }

        public class CommandParameters
        {
            public ConnTypes ConnType { get; set; }

            public string PortNameOrHost { get; set; }

            public string PortSpeedOrPortNumber { get; set; }

            public override bool Equals(object obj)
            {
                // Null or any other type is never equal.
                if (!(obj is CommandParameters m))
                {
                    return false;
                }

                // All three fields must match. Strings are compared case-sensitively.
                return
                    m.ConnType == ConnType &&
                    m.PortNameOrHost == PortNameOrHost &&
                    m.PortSpeedOrPortNumber == PortSpeedOrPortNumber;
            }

            public override string ToString()
            {
                // The three fields separated by spaces, for example "COM {PortNameOrHost}
                // {PortSpeedOrPortNumber}".
                return string.Format("{0} {1} {2}", ConnType, PortNameOrHost, PortSpeedOrPortNumber);
            }
        }

        public ServerParameters TraceClientParameters { get; set; }

        public CommandParameters ConnDevInitParameters { get; set; }

        public Dictionary<string, string[]> LmaxToResolutions { get; set; }
    }
}
