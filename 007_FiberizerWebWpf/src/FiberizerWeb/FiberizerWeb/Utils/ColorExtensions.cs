/*
 * Converts between WPF Color and PortableColor by copying the alpha, red, green and blue channels
 * one to one, so a round trip keeps every channel. Null inputs map to null in both directions, and
 * the nullable Color overload delegates to the non-nullable one.
 */
using System.Windows.Media;
using InventoryProj.Common.PCL.Models.Portable;

namespace FiberizerWeb.Utils
{
    public static class ColorExtensions
    {
        public static PortableColor? ToPortableColor(this Color? color)
        {
            return color?.ToPortableColor();
        }

        public static PortableColor? ToPortableColor(this Color color)
        {
            return new PortableColor
            {
                A = color.A,
                R = color.R,
                G = color.G,
                B = color.B
            };
        }

        public static Color? ToColor(this PortableColor? portableColor)
        {
            if (!portableColor.HasValue)
            {
                return null;
            }

            var pc = portableColor.Value;
            return new Color {A = pc.A, R = pc.R, G = pc.G, B = pc.B};
        }
    }
}
