/*
 * Loads an image from a stream with ImageGear and turns it into a BxBitmap, which holds raw pixel
 * bytes, a palette, a bit depth, a width, a height and a row stride. Convert loads one page and
 * rasterizes it first if it is a vector page. ConvertImGearRasterPage accepts only 1, 8, 24 and 32
 * bits per pixel. For 1-bit pages it rebuilds packed rows from per-row run ends through
 * RunEndsToPackedBits and SetWhiteBits, and for other depths it takes the byte content as is. The
 * stride is then derived from the data length and the height.
 */
using ImageGear.Core;
using ImageGear.Formats;
using System;
using System.IO;

namespace Drarivan.BarcodeXpressSdk
{
    /// <summary>
    /// This class converts images in many formats to
    /// a format that is easily read by BarcodeXpress.
    /// To attempt a read, the 'Stride' in bytes of
    /// the image must be known. Other required members
    /// are 'Width', 'Height', and 'Data'.
    /// </summary>
    internal static class BitmapConverter
    {
        /// <summary>
        /// Used by ConvertImGearRasterPage only when a 1-bit page has no palette of its own.
        /// </summary>
        private static readonly uint[] defaultGray1bppPalette = new uint[] { 0x0000000, 0xFFFFFF00 };
        /// <summary>
        /// Used only when an 8-bit page has no palette; it has one entry for each of the 256
        /// possible index values.
        /// </summary>
        private static readonly uint[] defaultGray8bppPalette = new uint[256] {
            0x00000000,0x01010100,0x02020200,0x03030300,0x04040400,0x05050500,0x06060600,0x07070700,
            0x08080800,0x09090900,0x0A0A0A00,0x0B0B0B00,0x0C0C0C00,0x0D0D0D00,0x0E0E0E00,0x0F0F0F00,
            0x10101000,0x11111100,0x12121200,0x13131300,0x14141400,0x15151500,0x16161600,0x17171700,
            0x18181800,0x19191900,0x1A1A1A00,0x1B1B1B00,0x1C1C1C00,0x1D1D1D00,0x1E1E1E00,0x1F1F1F00,
            0x20202000,0x21212100,0x22222200,0x23232300,0x24242400,0x25252500,0x26262600,0x27272700,
            0x28282800,0x29292900,0x2A2A2A00,0x2B2B2B00,0x2C2C2C00,0x2D2D2D00,0x2E2E2E00,0x2F2F2F00,
            0x30303000,0x31313100,0x32323200,0x33333300,0x34343400,0x35353500,0x36363600,0x37373700,
            0x38383800,0x39393900,0x3A3A3A00,0x3B3B3B00,0x3C3C3C00,0x3D3D3D00,0x3E3E3E00,0x3F3F3F00,
            0x40404000,0x41414100,0x42424200,0x43434300,0x44444400,0x45454500,0x46464600,0x47474700,
            0x48484800,0x49494900,0x4A4A4A00,0x4B4B4B00,0x4C4C4C00,0x4D4D4D00,0x4E4E4E00,0x4F4F4F00,
            0x50505000,0x51515100,0x52525200,0x53535300,0x54545400,0x55555500,0x56565600,0x57575700,
            0x58585800,0x59595900,0x5A5A5A00,0x5B5B5B00,0x5C5C5C00,0x5D5D5D00,0x5E5E5E00,0x5F5F5F00,
            0x60606000,0x61616100,0x62626200,0x63636300,0x64646400,0x65656500,0x66666600,0x67676700,
            0x68686800,0x69696900,0x6A6A6A00,0x6B6B6B00,0x6C6C6C00,0x6D6D6D00,0x6E6E6E00,0x6F6F6F00,
            0x70707000,0x71717100,0x72727200,0x73737300,0x74747400,0x75757500,0x76767600,0x77777700,
            0x78787800,0x79797900,0x7A7A7A00,0x7B7B7B00,0x7C7C7C00,0x7D7D7D00,0x7E7E7E00,0x7F7F7F00,
            0x80808000,0x81818100,0x82828200,0x83838300,0x84848400,0x85858500,0x86868600,0x87878700,
            0x88888800,0x89898900,0x8A8A8A00,0x8B8B8B00,0x8C8C8C00,0x8D8D8D00,0x8E8E8E00,0x8F8F8F00,
            0x90909000,0x91919100,0x92929200,0x93939300,0x94949400,0x95959500,0x96969600,0x97979700,
            0x98989800,0x99999900,0x9A9A9A00,0x9B9B9B00,0x9C9C9C00,0x9D9D9D00,0x9E9E9E00,0x9F9F9F00,
            0xA0A0A000,0xA1A1A100,0xA2A2A200,0xA3A3A300,0xA4A4A400,0xA5A5A500,0xA6A6A600,0xA7A7A700,
            0xA8A8A800,0xA9A9A900,0xAAAAAA00,0xABABAB00,0xACACAC00,0xADADAD00,0xAEAEAE00,0xAFAFAF00,
            0xB0B0B000,0xB1B1B100,0xB2B2B200,0xB3B3B300,0xB4B4B400,0xB5B5B500,0xB6B6B600,0xB7B7B700,
            0xB8B8B800,0xB9B9B900,0xBABABA00,0xBBBBBB00,0xBCBCBC00,0xBDBDBD00,0xBEBEBE00,0xBFBFBF00,
            0xC0C0C000,0xC1C1C100,0xC2C2C200,0xC3C3C300,0xC4C4C400,0xC5C5C500,0xC6C6C600,0xC7C7C700,
            0xC8C8C800,0xC9C9C900,0xCACACA00,0xCBCBCB00,0xCCCCCC00,0xCDCDCD00,0xCECECE00,0xCFCFCF00,
            0xD0D0D000,0xD1D1D100,0xD2D2D200,0xD3D3D300,0xD4D4D400,0xD5D5D500,0xD6D6D600,0xD7D7D700,
            0xD8D8D800,0xD9D9D900,0xDADADA00,0xDBDBDB00,0xDCDCDC00,0xDDDDDD00,0xDEDEDE00,0xDFDFDF00,
            0xE0E0E000,0xE1E1E100,0xE2E2E200,0xE3E3E300,0xE4E4E400,0xE5E5E500,0xE6E6E600,0xE7E7E700,
            0xE8E8E800,0xE9E9E900,0xEAEAEA00,0xEBEBEB00,0xECECEC00,0xEDEDED00,0xEEEEEE00,0xEFEFEF00,
            0xF0F0F000,0xF1F1F100,0xF2F2F200,0xF3F3F300,0xF4F4F400,0xF5F5F500,0xF6F6F600,0xF7F7F700,
            0xF8F8F800,0xF9F9F900,0xFAFAFA00,0xFBFBFB00,0xFCFCFC00,0xFDFDFD00,0xFEFEFE00,0xFFFFFF00,
        };

        internal static BxBitmap Convert(Stream imageStream)
        {
            // Runs on every call, before LoadPage, so the format setup always comes ahead of the
            // load.
            ImGearCommonFormats.Initialize();
            ImGearPage page = ImGearFileFormats.LoadPage(imageStream);
            // A vector page has no pixels, so it is rasterized and then goes through the same
            // raster path as a raster page.
            if (page is ImGearVectorPage)
            {
                return ConvertImGearRasterPage(((ImGearVectorPage)page).Rasterize());
            }
            else
            {
                return ConvertImGearRasterPage((ImGearRasterPage)page);
            }
        }

        internal static BxBitmap ConvertImGearRasterPage(ImGearRasterPage page)
        {
            BxBitmap bitmap = new BxBitmap();
            // The bit depth is checked before any data is read, so an unsupported depth fails
            // early without building a partial bitmap.
            if (page.DIB.BitDepth != 1 && page.DIB.BitDepth != 8 && page.DIB.BitDepth != 24 && page.DIB.BitDepth != 32)
            {
                // The invariant culture keeps the number in the message formatted the same way on
                // every machine.
                throw new InvalidBitmapException("Expected bit depths: 1, 8, 24, 32. Actual: " + page.DIB.BitDepth.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            if (page.DIB.BitDepth == 1)
            {
                // For 1-bit images the content is read as one array of run ends per row and
                // repacked into padded, MSB-first rows.
                bitmap.Data = RunEndsToPackedBits(page.DIB.Width, page.DIB.GetImage().Content as int[][]);
            }
            else
            {
                bitmap.Data = page.DIB.GetImage().Content as byte[];
            }
            if (page.DIB.Palette != null)
            {
                bitmap.Palette = new int[page.DIB.Palette.Length];
                for (int i = 0; i < bitmap.Palette.Length; i++)
                {
                    // Each palette entry is packed as Blue in the top byte, then Green, then Red,
                    // with Reserved in the lowest byte.
                    bitmap.Palette[i] = (page.DIB.Palette[i].Blue << 24) |
                                            (page.DIB.Palette[i].Green << 16) |
                                            (page.DIB.Palette[i].Red << 8) |
                                            (page.DIB.Palette[i].Reserved);
                }
            }
            else
            {
                if (page.DIB.BitDepth == 1)
                {
                    bitmap.Palette = new int[defaultGray1bppPalette.Length];
                    Array.Copy(defaultGray1bppPalette, bitmap.Palette, bitmap.Palette.Length);
                }
                else if (page.DIB.BitDepth == 8)
                {
                    bitmap.Palette = new int[defaultGray8bppPalette.Length];
                    Array.Copy(defaultGray8bppPalette, bitmap.Palette, bitmap.Palette.Length);
                }
                else
                {
                    // Deeper images get an empty palette rather than null, so callers can read its
                    // Length without a null check.
                    bitmap.Palette = new int[0];
                }
            }
            bitmap.BitsPerPixel = page.DIB.BitDepth;
            // The stride is the total byte count divided by the height, which assumes every row
            // has the same length. For a 1-bit page 100 pixels wide, each row is 16 bytes, so
            // Stride is 16. A height of zero makes this division throw.
            bitmap.Stride = bitmap.Data.Length / page.DIB.Height;
            bitmap.Width = page.DIB.Width;
            bitmap.Height = page.DIB.Height;
            return bitmap;
        }

        internal static byte[] RunEndsToPackedBits(int width, int[][] runends)
        {
            // The width is rounded up to a multiple of 32 bits and then converted to bytes, so
            // rows are 4-byte aligned. For example, width 100 gives 131 & ~31 = 128 bits, which is
            // 16 bytes.
            int stride = (((width + 31) & ~31) >> 3);
            byte[] bits = new byte[stride * runends.Length];
            for (int i = 0, bitsOffset = 0; i < runends.Length; i++)
            {
                int[] fragends = runends[i];
                // Element 0 of each row is skipped. Reading starts at index 1, with the first span
                // beginning at pixel 0.
                int k = 1;
                int whitePos = 0;
                int blackPos = fragends[k++];
                // Positions alternate between the end of a set span and the start of the next set
                // span. The loop stops once either position reaches the width, so every row array
                // must contain such a terminating value or indexing runs past its end.
                for (; ; )
                {
                    SetWhiteBits(bits, bitsOffset, whitePos, blackPos);
                    if (blackPos >= width)
                        break;
                    whitePos = fragends[k++];
                    if (whitePos >= width)
                        break;
                    blackPos = fragends[k++];
                }
                bitsOffset += stride;
            }
            return bits;
        }

        /// <summary>
        /// Sets bits in the half-open range [whitePos, blackPos) of one row starting at offset,
        /// with bit 0 as the most significant bit of each byte. Bits outside the range are left as
        /// they were.
        /// </summary>
        internal static void SetWhiteBits(byte[] packedBits, int offset, Int32 whitePos, Int32 blackPos)
        {
            int ix = whitePos >> 3;
            int bx = whitePos % 8;
            int iy = blackPos >> 3;
            int by = blackPos % 8;

            // For example, whitePos 2 and blackPos 6 give a mask of 0xFC & 0x3F = 0x3C, which sets
            // bits 2 through 5. Equal positions produce a zero mask, so nothing changes.
            if (ix == iy)
            {
                // bits to fill are in same byte
                byte fill = (byte)(0xff << (8 - by)); // black (i.e. 1) on the right
                fill &= (byte)(0xff >> bx);           // white (i.e. 0) on the left
                packedBits[offset + ix] |= fill;      // or into destination where 0s will show black
            }
            else
            {
                // When the span starts partway through a byte, the tail of that byte is filled
                // first. For example, whitePos 3 gives 0x1F, which sets bits 3 through 7.
                if (bx > 0)
                {
                    packedBits[offset + ix] |= (byte)(0xff >> bx);
                    ix += 1;
                }

                // Whole bytes strictly between the first and last partial bytes are set to 0xFF.
                int n = iy - ix;
                for (int c = 0; c < n; c++)
                {
                    packedBits[offset + ix++] = 0xff;
                }

                // When by is 0, the span ends exactly on a byte boundary and nothing of the last
                // byte is touched. For example, blackPos 13 ORs 0xF8 into byte 1, which sets bits
                // 8 through 12.
                if (by > 0)
                {
                    packedBits[offset + ix] |= (byte)(0xff << (8 - by));
                }
            }
        }

    }

    /// <summary>
    /// A plain result holder. Its setters are internal, so only code in this assembly, such as
    /// BitmapConverter, fills it.
    /// </summary>
    class BxBitmap
    {
        public BxBitmap()
        {

        }

        public Int32 Width
        {
            get;
            internal set;
        }
        public Int32 Height
        {
            get;
            internal set;
        }
        public Int32 BitsPerPixel
        {
            get;
            internal set;
        }
        public Int32 Stride
        {
            get;
            internal set;
        }
        /// <summary>
        /// Each entry is packed with Blue in the top byte and Reserved in the lowest byte. It is
        /// empty for 24- and 32-bit images.
        /// </summary>
        public int[] Palette
        {
            get;
            internal set;
        }
        /// <summary>
        /// Rows are stored one after another, each Stride bytes long, so Data.Length equals Stride
        /// times Height.
        /// </summary>
        public byte[] Data
        {
            get;
            internal set;
        }
    }
}
