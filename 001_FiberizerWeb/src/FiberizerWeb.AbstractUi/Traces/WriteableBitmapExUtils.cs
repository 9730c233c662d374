using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FiberizerWeb.AbstractUi.Traces
{
    // WriteableBitmapEx has these as plain static methods; the trace drawers call them as extensions.
    public static class WriteableBitmapExUtils
    {
        public static void DrawLine(this BitmapContext context, int pixelWidth, int pixelHeight, int x1, int y1, int x2, int y2, int color)
        {
            WriteableBitmapExtensions.DrawLine(context, pixelWidth, pixelHeight, x1, y1, x2, y2, color);
        }

        public static int ConvertColor(this Color color)
        {
            return WriteableBitmapExtensions.ConvertColor(color);
        }
    }
}
