using System;

namespace Fiberizer.Common
{
    /// <summary>
    /// Pack URIs of the images the program carries as resources (the parts are built into one assembly, Fiberizer)
    /// </summary>
    public static class ImageUriHelper
    {
        public static Uri FiberizerCommon(string relativePath) => Pack(relativePath);

        public static Uri FiberizerWeb(string relativePath) => Pack(relativePath);

        private static Uri Pack(string relativePath) => new Uri("pack://application:,,,/Fiberizer;component/" + relativePath);
    }
}
