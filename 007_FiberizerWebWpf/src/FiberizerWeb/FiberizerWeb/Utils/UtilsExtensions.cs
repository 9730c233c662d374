/*
 * Small extension helpers: byte-array compression forwarded to the GZip and Zip utilities, event
 * raising that tolerates no subscribers, conversion between WPF and portable points, and an upward
 * search of the visual tree. The helpers share no state.
 */
using System;
using System.Windows;
using System.Windows.Media;
using InventoryProj.Common.PCL.Models.Portable;

namespace FiberizerWeb.Utils
{
    public static class ByteArrayExtensions
    {
        public static byte[] Gzip(this byte[] content) => GZipUtility.GZip(content);

        public static byte[] Gunzip(this byte[] compressed) => GZipUtility.Gunzip(compressed);

        public static bool IsGZip(this byte[] data) => GZipUtility.IsGZip(data);

        public static byte[] Zip(this byte[] content) => ZipUtility.Zip(content);

        public static byte[] Unzip(this byte[] zippedContent) => ZipUtility.Unzip(zippedContent);
    }

    public static class EventHandlerExtensions
    {
        public static void Raise(this EventHandler handler, object sender)
        {
            // The ?. makes raising an event with no subscribers do nothing instead of throwing
            // NullReferenceException.
            handler?.Invoke(sender, EventArgs.Empty);
        }

        public static void Raise<TEventArgs>(this EventHandler<TEventArgs> handler, object sender, TEventArgs args)
        {
            handler?.Invoke(sender, args);
        }
    }

    public static class PointExtensions
    {
        public static PortablePoint ToPortablePoint(this Point point) => new PortablePoint { X = point.X, Y = point.Y };

        public static Point ToPoint(this PortablePoint point) => new Point(point.X, point.Y);
    }

    public static class VisualTreeExtensions
    {
        // The nearest element of the type above the element in the visual tree (null if none).
        public static T FirstVisualAncestor<T>(this DependencyObject element) where T : DependencyObject
        {
            // Starts from the parent, so the element itself is never returned even when it is a T.
            // Reaching the root ends the loop with null.
            for (var parent = VisualTreeHelper.GetParent(element); parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                if (parent is T found)
                    return found;
            }
            return null;
        }
    }
}

namespace FiberizerWeb.Utils
{
    // Stopwatch under the name the Silverlight-era code uses.
    public class SilverlightStopwatch : System.Diagnostics.Stopwatch
    {
    }
}
