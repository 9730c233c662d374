/*
 * Produces opaque colours with each channel 0 to 254 from a Random with a fixed seed, so every new
 * generator yields the same colour sequence. GetNextBrush wraps the next colour in a
 * SolidColorBrush.
 */
using System;
using System.Windows.Media;
using Color = System.Windows.Media.Color;

namespace FiberizerWeb.Utils
{
    public class RandomPastelColorGenerator
    {
        private readonly Random _random;

        public RandomPastelColorGenerator()
        {
            _random = new Random(20);
        }

        public SolidColorBrush GetNextBrush()
        {
            return new SolidColorBrush(GetNext());
        }

        public Color GetNext()
        {
            var red = (byte)_random.Next(255);
            var blue = (byte)_random.Next(255);
            var green = (byte)_random.Next(255);
            return new Color() { A = 255, R = red, B = blue, G = green };
        }
    }
}
