/*
 * A plain data holder for one tile: a file id, an index, and original and analysed bitmaps; the
 * tile is selectable only when FileId is not Guid.Empty.
 */
using System;
using System.Windows.Media.Imaging;
using Caliburn.Micro;

namespace FiberizerWeb.DocumentManagement.Documents
{
    public class FiberscopeTileViewModel : PropertyChangedBase
    {
        public Guid FileId { get; set; }
        public int Index { get; set; }
        public BitmapSource Original { get; set; }
        public BitmapSource Analysed { get; set; }
        public bool IsSelectable => FileId != Guid.Empty;
    }
}
