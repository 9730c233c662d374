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

        Super = Owner,

        /// <summary>
        /// Only write data inside, cannot share collection
        /// </summary>
        Member=1
    }
}
