namespace FiberizerApi.Shared.Models
{
    public enum CopyingState
    {
        /// <summary>
        /// Collecting ids for copy
        /// </summary>
        Preparing,
        /// <summary>
        /// Copying all collected client
        /// </summary>
        Copying,
        /// <summary>
        /// Join nodes and references, set thresholds for client if needed
        /// </summary>
        Completing,
        InProgress = Copying
    }
}
