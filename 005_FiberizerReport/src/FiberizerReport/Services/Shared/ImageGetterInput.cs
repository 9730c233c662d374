using FiberizerApi.Shared.Models;
using System.Windows.Media;

namespace FiberizerReport
{
    // What an IImageGetter draws: one SOR file (filtered first when EnableFilter), its place and its trace colour.
    public class ImageGetterInput
    {
        public byte[] Data { get; private set; }

        public bool EnableFilter { get; private set; }

        public ApiGpsLocation Gps { get; private set; }

        public Color TraceColor { get; private set; }

        public static ImageGetterInput Create(byte[] data, bool enableFilter, ApiGpsLocation gps, Color traceColor)
        {
            return new ImageGetterInput { Data = data, EnableFilter = enableFilter, Gps = gps, TraceColor = traceColor };
        }
    }
}
