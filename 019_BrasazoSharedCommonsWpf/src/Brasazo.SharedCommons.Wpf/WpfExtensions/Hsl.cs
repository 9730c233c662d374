/*
 * Holds a hue, saturation and luminance, each clamped into 0..1 by the property setters, and
 * converts them to an opaque WPF Color using the HSL-to-RGB piecewise formula. The constructor
 * goes through the setters, so clamping applies at construction too. Brightness returns a scaled
 * copy.
 */
using System;
using System.Windows.Media;

namespace Brasazo.SharedCommons.ColorsTable
{
    /// <summary>
    /// Usage:
    /// var someColor = new Hsl(hue, saturation, luminance).Color;
    /// </summary>
    public struct Hsl
    {
        private double _h;
        private double _s;
        private double _l;

        public Hsl(double hue, double saturation, double luminance) : this()
        {
            H = hue;
            S = saturation;
            L = luminance;
        }

        private static double CoerceNormal(double value)
        {
            if (value > 1)
                return 1;

            return value < 0 ? 0 : value;
        }

        public double H
        {
            get { return _h; }
            set { _h = CoerceNormal(value); }
        }

        public double S
        {
            get { return _s; }
            set { _s = CoerceNormal(value); }
        }

        public double L
        {
            get { return _l; }
            set { _l = CoerceNormal(value); }
        }

        public Color Color
        {
            get
            {
                byte n = 0;
                var rgb = new double[3];

                var hue = _h;
                var saturation = _s;
                var luminance = _l;

                // Zero saturation gives a grey in which every channel equals the luminance.
                if (saturation.Equals(0.0))
                {
                    rgb[0] = rgb[1] = rgb[2] = luminance;
                }
                else
                {
                    // temp2 is the highest value a channel can reach and temp1 the lowest; for
                    // luminance 0.5 and saturation 1, temp2 is 1 and temp1 is 0.
                    var temp2 = luminance < 0.5 ? luminance * (1d + saturation) : luminance + saturation - luminance * saturation;
                    var temp1 = 2d * luminance - temp2;

                    // Each channel samples the hue a third of the circle apart: red at +1/3, green
                    // at the hue, blue at -1/3.
                    rgb[0] = hue + 1d / 3d;
                    rgb[1] = hue;
                    rgb[2] = hue - 1d / 3d;

                    for (n = 0; n < 3; n++)
                    {
                        // One wrap step suffices because hue is at most 1 and the offsets are at
                        // most 1/3.
                        rgb[n] = rgb[n] < 0d ? rgb[n] + 1 : ((rgb[n] > 1d) ? rgb[n] - 1d : rgb[n]);

                        // A rising ramp below 1/6, a plateau at temp2 below 1/2 and a falling ramp
                        // below 2/3; otherwise the channel is temp1. For hue 0, red sits at 1/3 on
                        // the plateau, so it gets temp2.
                        if (rgb[n] * 6d < 1d)
                        {
                            rgb[n] = temp1 + (temp2 - temp1) * 6d * rgb[n];
                            continue;
                        }

                        if (rgb[n] * 2d < 1d)
                        {
                            rgb[n] = temp2;
                            continue;
                        }

                        if (rgb[n] * 3d < 2d)
                        {
                            rgb[n] = temp1 + (temp2 - temp1) * 6d * ((2d / 3d) - rgb[n]);
                            continue;
                        }

                        rgb[n] = temp1;
                    }
                }

                // The byte cast truncates, so only a channel of exactly 1.0 reaches 255; alpha is
                // always 255.
                return Color.FromArgb(255, (byte) (rgb[0] * 255d), (byte) (rgb[1] * 255d), (byte) (rgb[2] * 255d));
            }
        }

        /// <summary>
        /// The L setter clamps the product, so factors above 1 stop at full luminance.
        /// </summary>
        public Hsl Brightness(double brightness)
        {
            return new Hsl(H, S, L * brightness);
        }
    }
}
