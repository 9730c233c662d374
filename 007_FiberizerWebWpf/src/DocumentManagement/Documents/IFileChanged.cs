/*
 * Contract for a named file editor: discard edits, save asynchronously, or save-as returning a
 * bool.
 */
namespace FiberizerWeb.DocumentManagement.Documents
{
    public interface IFileEditor : AbstractUi.Document.IHaveName
    {
        void Discard();
        System.Threading.Tasks.Task Save();
        System.Threading.Tasks.Task<bool> SaveAs();
    }
}
