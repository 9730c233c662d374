/*
 * Message that carries a single VScout element for validation.
 */
using FiberizerWeb.DocumentManagement.Documents.VScout;

namespace FiberizerWeb.ViewModels.VScout
{
    public class VScoutValidateMessage
    {
        public IVScoutElement VScoutElement { get; set; }
    }
}
