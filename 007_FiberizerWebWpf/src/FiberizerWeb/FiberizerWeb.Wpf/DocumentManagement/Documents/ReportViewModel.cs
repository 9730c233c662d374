/*
 * Holds the bytes of a generated report and the object that created it, and notifies bindings when
 * the bytes are replaced.
 */
using FiberizerWeb.AbstractUi.Document;

// ReSharper disable once CheckNamespace
namespace FiberizerWeb.DocumentManagement.Documents
{
    public class ReportViewModel : EditingViewModel
    {
        public ReportViewModel(IHaveName creator, IFileEditor fileEditor) : base(fileEditor)
        {
            Creator = creator;
        }
        public IHaveName Creator { get; private set; }

        private byte[] _data;
        public byte[] Data
        {
            get => _data;
            set
            {
                // Compares references, so changing the contents of the same array raises no
                // notification.
                if (_data == value)
                    return;

                _data = value;

                NotifyOfPropertyChange(() => Data);
            }
        }
    }
}
