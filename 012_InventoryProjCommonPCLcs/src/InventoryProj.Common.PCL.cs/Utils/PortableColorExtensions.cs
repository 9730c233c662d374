/*
 * Maps color resource keys to PortableColor values and back, and picks black or white text for a
 * key. Each _tagged entry repeats its plain entry with alpha 0xFE instead of 0xFF, or 0x01 instead
 * of 0x00 for transparent; in the hex strings the leading FF becomes FE. TransparentColor also
 * represents a missing color: DefaultForNull turns null into it, and ToNullable turns it back into
 * null.
 */
using System.Collections.Generic;
using System.Linq;
using InventoryProj.Common.PCL.Models.Portable;

namespace InventoryProj.Common.PCL.Utils {
    public static class PortableColorExtensions {
        /// <summary>
        /// PortableColor is a value type, so the dictionary and AllColors keep copies taken at type
        /// initialization. Assigning this field later changes DefaultForNull and ToNullable but not
        /// those copies.
        /// </summary>
        public static PortableColor TransparentColor = new PortableColor {
            A = 0x00,
            R = 0xFF,
            G = 0xFF,
            B = 0xFF
        };


        /// <summary>
        /// PortableColorToResourceKey searches these values with SingleOrDefault, so two keys
        /// sharing a color value would make that lookup throw.
        /// </summary>
        public static readonly Dictionary<string, PortableColor> KnownToPortableColors = new Dictionary<string, PortableColor> {
            {"IDS_color_transparent", TransparentColor},
            {"IDS_color_blue", new PortableColor {A = 0xFF, R = 0x00, G = 0x00, B = 0xFF}},
            {"IDS_color_orange", new PortableColor {A = 0xFF, R = 0xFF, G = 0xA5, B = 0x00}},
            {"IDS_color_green", new PortableColor("#FF339E36")},
            {"IDS_color_brown", new PortableColor {A = 0xFF, R = 0xA5, G = 0x2A, B = 0x2A}},
            {"IDS_color_gray", new PortableColor {A = 0xFF, R = 0x80, G = 0x80, B = 0x80}},
            {"IDS_color_white", new PortableColor {A = 0xFF, R = 0xFF, G = 0xFF, B = 0xFF}},
            {"IDS_color_red", new PortableColor {A = 0xFF, R = 0xFF, G = 0x00, B = 0x00}},
            {"IDS_color_black", new PortableColor {A = 0xFF, R = 0x00, G = 0x00, B = 0x00}},
            {"IDS_color_yellow", new PortableColor {A = 0xFF, R = 0xFF, G = 0xFF, B = 0x00}},
            {"IDS_color_purple", new PortableColor {A = 0xFF, R = 0x80, G = 0x00, B = 0x80}},
            {"IDS_color_pink", new PortableColor("#FFFA91CC")},
            {"IDS_color_aqua", new PortableColor("#FF17CBFE")},
            {"IDS_color_olive", new PortableColor("#FFAEA139")},
            {"IDS_color_beige", new PortableColor("#FFEBD5BD")},
            {"IDS_color_darkPink", new PortableColor("#FFC25D7D")},
            {"IDS_color_lightGreen", new PortableColor("#FF02FF02")},
            {"IDS_color_transparent_tagged", new PortableColor {A = 0x01, R = 0xFF, G = 0xFF, B = 0xFF}},
            {"IDS_color_blue_tagged", new PortableColor {A = 0xFE, R = 0x00, G = 0x00, B = 0xFF}},
            {"IDS_color_orange_tagged", new PortableColor {A = 0xFE, R = 0xFF, G = 0xA5, B = 0x00}},
            {"IDS_color_green_tagged", new PortableColor("#FE339E36")},
            {"IDS_color_brown_tagged", new PortableColor {A = 0xFE, R = 0xA5, G = 0x2A, B = 0x2A}},
            {"IDS_color_gray_tagged", new PortableColor {A = 0xFE, R = 0x80, G = 0x80, B = 0x80}},
            {"IDS_color_white_tagged", new PortableColor {A = 0xFE, R = 0xFF, G = 0xFF, B = 0xFF}},
            {"IDS_color_red_tagged", new PortableColor {A = 0xFE, R = 0xFF, G = 0x00, B = 0x00}},
            {"IDS_color_black_tagged", new PortableColor {A = 0xFE, R = 0x00, G = 0x00, B = 0x00}},
            {"IDS_color_yellow_tagged", new PortableColor {A = 0xFE, R = 0xFF, G = 0xFF, B = 0x00}},
            {"IDS_color_purple_tagged", new PortableColor {A = 0xFE, R = 0x80, G = 0x00, B = 0x80}},
            {"IDS_color_pink_tagged", new PortableColor("#FEFA91CC")},
            {"IDS_color_aqua_tagged", new PortableColor("#FE17CBFE")},
            {"IDS_color_olive_tagged", new PortableColor("#FEAEA139")},
            {"IDS_color_beige_tagged", new PortableColor("#FEEBD5BD")},
            {"IDS_color_darkPink_tagged", new PortableColor("#FEC25D7D")},
            {"IDS_color_lightGreen_tagged", new PortableColor("#FE02FF02")}
        };


        /// <summary>
        /// Keys listed here get white text. Any other key, unknown ones included, gets black.
        /// </summary>
        private static readonly string[] ResourceKeysForWhiteForeground = {
            "IDS_color_blue", "IDS_color_brown", "IDS_color_gray",
            "IDS_color_black", "IDS_color_purple", "IDS_color_blue_tagged",
            "IDS_color_brown_tagged", "IDS_color_gray_tagged", "IDS_color_black_tagged",
            "IDS_color_purple_tagged"
        };

        /// <summary>
        /// Static initializers run in textual order, so this must stay below KnownToPortableColors
        /// or it would read a null dictionary.
        /// </summary>
        public static PortableColor[] AllColors { get; private set; } = KnownToPortableColors.Values.ToArray();

        public static string PortableColorToResourceKey(this PortableColor portableColor) {
            // A linear search over every entry, matching by value equality.
            var pair = KnownToPortableColors.SingleOrDefault(x => x.Value.Equals(portableColor));

            // A miss yields the default pair, whose key is null. Comparing against that default
            // detects it, and the method returns null.
            if ( ! pair.Equals(default(KeyValuePair<string, PortableColor>))) {
                return pair.Key;
            }

            return null;
        }


        public static PortableColor ResourceKeyToPortableColor(this string resourceKey) {
            // An unknown key throws KeyNotFoundException, and a null key throws
            // ArgumentNullException.
            return KnownToPortableColors[resourceKey];
        }


        public static string ResourceKeyToCellForegroundResourceKey(this string resourceKey) {
            // The comparison is ordinal and case-sensitive, so "ids_color_blue" gets black.
            if (!ResourceKeysForWhiteForeground.Any(x => x == resourceKey)) {
                // black
                return "IDS_color_black";
            }
            // white
            return "IDS_color_white";
        }


        public static PortableColor DefaultForNull(this PortableColor? portableColor) {
            // Turns null into TransparentColor, the inverse of ToNullable below.
            return portableColor ?? TransparentColor;
        }


        public static PortableColor? ToNullable(this PortableColor portableColor) {
            // TransparentColor.ToNullable() is null, and null.DefaultForNull() gives
            // TransparentColor back. The tagged transparent has alpha 0x01, so it stays a non-null
            // value.
            return TransparentColor.Equals(portableColor) ? null : (PortableColor?) portableColor;
        }
    }
}
