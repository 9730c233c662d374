/*
 * Builds a base address. A non-empty overrideAddress replaces defaultAddress, and a non-empty
 * overridePort is then appended after a colon, so base "A" with port "8080" gives "A:8080".
 */
namespace FiberizerApi.Shared
{
    public static class FiberizerCloudAddressHelper
    {
        public static string GetBaseAddress(string defaultAddress, string overridePort, string overrideAddress)
        {
            string baseAddress = defaultAddress;
            if (!string.IsNullOrEmpty(overrideAddress))
            {
                baseAddress = overrideAddress;
            }

            if (!string.IsNullOrEmpty(overridePort))
            {
                baseAddress = baseAddress + ":" + overridePort;
            }

            return baseAddress;
        }
    }
}
