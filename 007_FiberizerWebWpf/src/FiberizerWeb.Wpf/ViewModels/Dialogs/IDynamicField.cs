using FiberizerApi.Shared.Models;

namespace FiberizerWeb.ViewModels.Dialogs
{
    // A field of a report template the user fills before the report is made.
    public interface IDynamicField
    {
        ApiDynamicField Field { get; }

        /// <summary>
        /// Typed as object so fields with different value types share one interface.
        /// </summary>
        object Value { get; set; }
    }
}
