/*
 * Reads and rewrites the APP1 segment of an in-memory JPEG by walking its marker segments from the
 * start-of-image marker to the start of scan. Parse and Insert share one loop shape: each step
 * expects a 0xFF byte, switches on the following marker code, and adds the segment's length to the
 * index. The for loop's own ++i then lands on the next 0xFF. Parse stores each APP1 payload it
 * meets in m_imageData, which GetImageData turns into text. Insert does the reverse: it deletes
 * every APP1 it meets and splices in a new one built from a string, so the byte array is replaced
 * as it goes.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace Fiberizer.Common.Fiberscope
{
    public class JpegExif
    {
        private const byte MARKER = 0xFF;
        private const byte COM_MARKER = 0xFE;

        private const byte SOF0_MARKER = 0xC0;
        private const byte SOF2_MARKER = 0xC2;
        private const byte DHT_MARKER = 0xC4;

        private const byte RST0_MARKER = 0xD0;
        private const byte RST1_MARKER = 0xD1;
        private const byte RST2_MARKER = 0xD2;
        private const byte RST3_MARKER = 0xD3;
        private const byte RST4_MARKER = 0xD4;
        private const byte RST5_MARKER = 0xD5;
        private const byte RST6_MARKER = 0xD6;
        private const byte RST7_MARKER = 0xD7;

        private const byte APP0_MARKER = 0xE0;
        private const byte APP1_MARKER = 0xE1;
        private const byte APP2_MARKER = 0xE2;
        private const byte APP3_MARKER = 0xE3;
        private const byte APP4_MARKER = 0xE4;
        private const byte APP5_MARKER = 0xE5;
        private const byte APP6_MARKER = 0xE6;
        private const byte APP7_MARKER = 0xE7;
        private const byte APP8_MARKER = 0xE8;
        private const byte APP9_MARKER = 0xE9;
        private const byte APPA_MARKER = 0xEA;
        private const byte APPB_MARKER = 0xEB;
        private const byte APPC_MARKER = 0xEC;
        private const byte APPD_MARKER = 0xED;
        private const byte APPE_MARKER = 0xEE;
        private const byte APPF_MARKER = 0xEF;

        private const byte SOI_MARKER = 0xD8;
        private const byte EOI_MARKER = 0xD9;

        private const byte SOS_MARKER = 0xDA;
        private const byte DQT_MARKER = 0xDB;
        private const byte DRI_MARKER = 0xDD;

        /// <summary>
        /// Last APP1 block read by Parse, since each APP1 overwrites it, or the block built by
        /// Insert; InsertAPP1Block and GetImageData both depend on it being set first.
        /// </summary>
        private BlockAPP1 m_imageData;

        /// <summary>
        /// Parses with a fresh instance, so this instance's m_imageData is neither used nor
        /// changed; an empty array, a failed parse or any exception all give (false, "").
        /// </summary>
        public KeyValuePair<bool, string> ParseImageDataFromJpeg(byte[] jpeg)
        {
            if (jpeg.Length == 0)
            {
                return new KeyValuePair<bool, string>(false, "");
            }

            var exif = new JpegExif();
            try
            {
                if (!exif.Parse(jpeg))
                {
                    return new KeyValuePair<bool, string>(false, "");
                }
            }
            catch (Exception)
            {
                return new KeyValuePair<bool, string>(false, "");
            }

            return exif.GetImageData();
        }

        /// <summary>
        /// Returns false on a bad layout but can throw from ProcessUnknownBlock or
        /// ProcessAPP1Marker when a length runs past the end.
        /// </summary>
        public bool Parse(byte[] data)
        {
            if (data.Length < 2)
            {
                return false;
            }

            if ((data[0] != MARKER) || (data[1] != SOI_MARKER))
            {
                return false;
            }

            int size = data.Length;

            // Trace: FF D8 at 0–1 adds 0, so ++i gives 2; FF E0 at 2–3 with length bytes 00 10 at
            // 4–5 makes i = 3 + 16 = 19, and ++i lands on 20, the next 0xFF. A marker code with no
            // case adds nothing, so the very next byte must be 0xFF.
            for (int i = 0; i < size; ++i)
            {
                if (data[i++] != MARKER)
                {
                    return false;
                }

                if (i >= size)
                {
                    return false;
                }

                switch (data[i])
                {
                    case DRI_MARKER: i += ProcessDRIBlock(ref data, i + 1);
                        continue;
                    case RST0_MARKER: // no break
                    case RST1_MARKER: // no break
                    case RST2_MARKER: // no break
                    case RST3_MARKER: // no break
                    case RST4_MARKER: // no break
                    case RST5_MARKER: // no break
                    case RST6_MARKER: // no break
                    case RST7_MARKER: // no break
                    case SOI_MARKER: // no break
                    case EOI_MARKER: i += ProcessUnknownNoSizeBlock(ref data, i + 1);
                        continue;
                    // Scan data is skipped; after ++i the loop reads the last two bytes, expecting
                    // FF D9, and a last byte other than 0xFF at size-2 returns false.
                    case SOS_MARKER: i = size - 3;
                        continue;
                    case SOF0_MARKER: // no break
                    case SOF2_MARKER: // no break
                    case DHT_MARKER: // no break
                    case DQT_MARKER: // no break

                    case APP0_MARKER: // no break
                    case APP2_MARKER: // no break
                    case APP3_MARKER: // no break
                    case APP4_MARKER: // no break
                    case APP5_MARKER: // no break
                    case APP6_MARKER: // no break
                    case APP7_MARKER: // no break
                    case APP8_MARKER: // no break
                    case APP9_MARKER: // no break
                    case APPA_MARKER: // no break
                    case APPB_MARKER: // no break
                    case APPC_MARKER: // no break
                    case APPD_MARKER: // no break
                    case APPE_MARKER: // no break
                    case APPF_MARKER: // no break
                    case COM_MARKER: i += ProcessUnknownBlock(ref data, i + 1);
                        continue;
                    case APP1_MARKER: i += ProcessAPP1Marker(ref data, i + 1);
                        continue;
                }
            }

            return true;
        }

        /// <summary>
        /// Removes each existing APP1 and inserts one new APP1: right after the APP0 segment, or
        /// before the start of scan when no APP0 has been seen. data is reassigned on every splice.
        /// </summary>
        public bool Insert(ref byte[] data, string imageData)
        {
            m_imageData = new BlockAPP1(imageData);

            if ((data[0] != MARKER) || (data[1] != SOI_MARKER))
            {
                return false;
            }

            var inserted = false;
            for (int i = 0; i < data.Length; ++i)
            {
                if (data[i++] != MARKER)
                {
                    return false;
                }

                switch (data[i])
                {
                    case DRI_MARKER: i += ProcessDRIBlock(ref data, i + 1);
                        continue;
                    case RST0_MARKER: // no break
                    case RST1_MARKER: // no break
                    case RST2_MARKER: // no break
                    case RST3_MARKER: // no break
                    case RST4_MARKER: // no break
                    case RST5_MARKER: // no break
                    case RST6_MARKER: // no break
                    case RST7_MARKER: // no break
                    case SOI_MARKER: // no break
                    case EOI_MARKER: i += ProcessUnknownNoSizeBlock(ref data, i + 1);
                        continue;
                    case SOS_MARKER:
                        if (!inserted) // no APP0 to follow: the block goes before the scan
                            InsertAPP1Block(ref data, i - 1);
                        // Uses the length after insertion so the closing FF D9 check still lines
                        // up.
                        i = data.Length - 3;
                        continue;
                    case SOF0_MARKER: // no break
                    case SOF2_MARKER: // no break
                    case DHT_MARKER: // no break
                    case DQT_MARKER: // no break
                    case APP2_MARKER: // no break
                    case APP3_MARKER: // no break
                    case APP4_MARKER: // no break
                    case APP5_MARKER: // no break
                    case APP6_MARKER: // no break
                    case APP7_MARKER: // no break
                    case APP8_MARKER: // no break
                    case APP9_MARKER: // no break
                    case APPA_MARKER: // no break
                    case APPB_MARKER: // no break
                    case APPC_MARKER: // no break
                    case APPD_MARKER: // no break
                    case APPE_MARKER: // no break
                    case APPF_MARKER: // no break
                    case COM_MARKER: i += ProcessUnknownBlock(ref data, i + 1);
                        continue;
                    case APP1_MARKER:
                        // The segment's 0xFF now sits at i-1; adding 0 and subtracting 2 leaves i
                        // at i-2, so ++i returns to that position and reads the segment that moved
                        // down.
                        i += DeleteAPP1Block(ref data, i + 1);
                        i -= 2;
                        continue;
                    case APP0_MARKER:
                        // i now points at the last byte of APP0, so the new block starts right
                        // after it.
                        i += ProcessUnknownBlock(ref data, i + 1);
                        // Adding the full inserted length moves i to the new block's last byte, so
                        // the new APP1 is skipped rather than deleted by the APP1 case.
                        i += InsertAPP1Block(ref data, i + 1);
                        inserted = true;
                        continue;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes FF E1, a big-endian length that counts its own two bytes, then the payload; a
        /// 100-byte payload gives length 102 (00 66) and returns 104. It returns 0 when there is no
        /// block, which leaves the caller's index unchanged.
        /// </summary>
        private int InsertAPP1Block(ref byte[] data, int pos)
        {
            if (m_imageData == null)
            {
                return 0;
            }

            var exifData = m_imageData.Serialize();

            int sizeWithSizeBytes = exifData.Length + 2;

            var temp = data.ToList();
            temp.Insert(pos++, 0xFF);
            temp.Insert(pos++, 0xE1);
            temp.Insert(pos++, (byte)((sizeWithSizeBytes >> 8) & 0xFF));
            temp.Insert(pos++, (byte)(sizeWithSizeBytes & 0xFF));
            temp.InsertRange(pos, exifData);

            data = temp.ToArray();

            return sizeWithSizeBytes + 2;
        }

        /// <summary>
        /// pos is the index of the length bytes, so the range starting at pos-2 also takes the FF
        /// E1 marker; blockSize+2 covers the marker, length and payload.
        /// </summary>
        private int DeleteAPP1Block(ref byte[] data, int pos)
        {
            var blockSize = ProcessUnknownBlock(ref data, pos);

            var temp = data.ToList();
            temp.RemoveRange(pos - 2, blockSize + 2);

            data = temp.ToArray();

            return 0;
        }

        /// <summary>
        /// The DRI length field is fixed at 4, so the marker code plus 4 reaches the segment's last
        /// byte.
        /// </summary>
        private int ProcessDRIBlock(ref byte[] data, int pos)
        {
            return 4;
        }

        /// <summary>
        /// These markers carry no length field, so nothing is skipped beyond the marker code.
        /// </summary>
        private int ProcessUnknownNoSizeBlock(ref byte[] data, int pos)
        {
            return 0;
        }

        /// <summary>
        /// Reads the big-endian length at pos and pos+1 (00 10 gives 16), which includes those two
        /// bytes; it throws when the length bytes or the segment's end fall outside the array.
        /// </summary>
        private int ProcessUnknownBlock(ref byte[] data, int pos)
        {
            if (data.Length <= (pos + 1))
            {
                throw new System.Exception();
            }

            // Get two bytes size + 2 Markers
            int blockSize = data[pos];
            blockSize <<= 8;
            blockSize += data[pos + 1];

            if (data.Length <= (pos + blockSize))
            {
                throw new System.Exception();
            }

            return blockSize;
        }

        private int ProcessAPP1Marker(ref byte[] data, int pos)
        {
            // Skips the two length bytes to reach the first payload byte.
            int posWithMarker = pos + 2;
            int exifSize = ProcessUnknownBlock(ref data, pos);

            // The block size counts its own two size bytes
            var exif = new char[exifSize - 2];
            Array.Copy(data, posWithMarker, exif, 0, exifSize - 2);
            m_imageData = new BlockAPP1(exif, exifSize - 2);

            return exifSize;
        }

        /// <summary>
        /// Reports true only after Parse found an APP1 or Insert built one; the text comes from
        /// BlockAPP1.
        /// </summary>
        public KeyValuePair<bool, string> GetImageData()
        {
            if (m_imageData == null)
            {
                return new KeyValuePair<bool, string>(false, "");
            }

            return new KeyValuePair<bool, string>(true, m_imageData.GetText());
        }

        /// <summary>
        /// Because jpeg is passed on by ref, the caller's array can already be replaced when false
        /// is returned after an exception partway through Insert.
        /// </summary>
        public static bool SerializeImageDataToJpeg(ref byte[] jpeg, string imageData)
        {
            if (jpeg.Length == 0)
            {
                return false;
            }

            var exif = new JpegExif();
            try
            {
                if (!exif.Insert(ref jpeg, imageData))
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
