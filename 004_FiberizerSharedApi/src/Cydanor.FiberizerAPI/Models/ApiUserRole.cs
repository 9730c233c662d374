namespace FiberizerApi.Shared.Models
{
    /// <summary>
    /// User role of collection, determine access level to share
    /// </summary>
    public enum ApiUserRole : byte
    {
        /// <summary>
        /// Full control
        /// </summary>
        Owner=0,

        /// <summary>
        /// Only write data inside, cannot share collection
        /// </summary>
        Member=1,

        /// <summary>
        /// The local project's user (UserRoleEx.ToUserRole needs one member per value)
        /// </summary>
        Super=2
    }
}
