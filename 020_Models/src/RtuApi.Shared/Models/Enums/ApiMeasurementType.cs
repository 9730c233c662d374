/*
 * Measurement kinds with fixed integer values; each EnumMember value is the name that serializers
 * reading that attribute use in place of the member name.
 */
using System.Runtime.Serialization;

namespace RtuApi.Shared.Models
{
    public enum ApiMeasurementType
    {
        [EnumMember(Value = "manual")]

        Manual = 0,

        [EnumMember(Value = "vscout_single_laser")]

        VscoutSingleLaser = 1,
        [EnumMember(Value = "vscout_all_lasers")]

        VscoutAllLasers = 2,
        [EnumMember(Value = "auto_with_current_params")]

        AutoWithCurrentParams = 3
    }
}
