using System.Windows.Media;

namespace FiberizerWeb.DocumentManagement.Nodes
{
    // A colour stored as text ("#AARRGGBB" or a colour name).
    public static class ColorFromString
    {
        public static Color ToColor(string text)
        {
            return (Color)ColorConverter.ConvertFromString(text);
        }
    }
}
