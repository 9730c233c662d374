/*
 * Holds a text string and converts it to and from an APP1 payload: a fixed 32-byte header whose
 * bytes 20 and 21 carry the text length, followed by one byte per character. JpegExif builds one
 * from a parsed segment or from caller text, and serializes it when inserting.
 */
using System;
using System.Collections.Generic;
using System.Linq;



namespace Fiberizer.Common.Fiberscope
{
    public class BlockAPP1
    {
        private string text;
        private readonly byte[] EXIF_IMAGE_DATA = { 0x45, 0x78, 0x69, 0x66, 0x00, 0x00, 0x49, 0x49, 0x2A, 0x00,
                                                    0x08, 0x00, 0x00, 0x00, 0x01, 0x00, 0x0E, 0x01, 0x02, 0x00,
                                                    0x00, 0x00, 0x00, 0x00, 0x1A, 0x00, 0x00, 0x00, 0x00, 0x00,
                                                    0x00, 0x00 };
        public BlockAPP1(string newText)
        {
            text = newText;
        }

        /// <summary>
        /// Returns empty text when size is under 33. Otherwise it reads the little-endian length
        /// from bytes 20–21 and clamps it to the bytes present: size 40 with a stored length of 10
        /// yields 8 characters, starting at index 32.
        /// </summary>
        public BlockAPP1(char[] data, int size)
        {
            if (size < 33)
            {
                text = "";
                return;
            }

            int textSize = data[21] << 8;
            textSize += data[20];

            // The text follows the 32 bytes of the EXIF header written by Serialize
            text = new string(data, EXIF_IMAGE_DATA.Length, Math.Min(textSize, size - EXIF_IMAGE_DATA.Length));
        }

        /// <summary>
        /// For "abc" this gives byte 20 = 3, byte 21 = 0, and 35 bytes in all; each char is written
        /// as its low byte only.
        /// </summary>
        public byte[] Serialize()
        {
            var data = new List<byte>(EXIF_IMAGE_DATA);
            data[21] = (byte)(text.Length >> 8);
            data[20] = (byte)(text.Length & 0x000000FF);
            foreach (char ch in text)
            {
                data.Add((byte)ch);
            }

            return data.ToArray();
        }

        public string GetText()
        {
            return text;
        }

        private void SetText(string newText)
        {
            text = newText;
        }
    }
}
