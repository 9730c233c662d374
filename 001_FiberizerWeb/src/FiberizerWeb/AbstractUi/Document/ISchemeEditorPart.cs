using System.Threading.Tasks;

namespace FiberizerWeb.AbstractUi.Document
{
    /// <summary>
    /// This interface provides access to data of "leftDock.Links" panel items from "Document.SchemePane".
    /// Link means left menu item or window or corresponding view-model.
    /// </summary>
    public interface ISchemeEditorPart
    {
        Task<bool> Close();
        Task<bool> Save();
        Task<bool> AskAddWavelengthToAllElements(double wavelength);
        Task GenerateSor();
    }
}
