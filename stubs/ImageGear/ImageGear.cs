// Stand-in for the ImageGear imaging library, with the members that BarcodeXpress calls.
// System.Drawing (libgdiplus) decodes the image; the stand-in reads no vector formats.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using ImageGear.Core;

namespace ImageGear.Core
{
    public abstract class ImGearPage
    {
    }

    public class ImGearRasterPage : ImGearPage
    {
        public ImGearRasterPage(ImGearDIB dib)
        {
            DIB = dib;
        }

        public ImGearDIB DIB { get; }
    }

    public class ImGearVectorPage : ImGearPage
    {
        public ImGearRasterPage Rasterize()
        {
            // This stub always throws, so loading any vector page fails, unlike ImageGear, whose
            // Rasterize renders the vector page into a raster page.
            throw new NotSupportedException("The ImageGear stand-in reads no vector formats.");
        }
    }

    public struct ImGearRGBQuad
    {
        public byte Blue;
        public byte Green;
        public byte Red;
        public byte Reserved;
    }

    /// <summary>The pixels of a page: for 1 bit a row of run ends each, else top-down rows, 4-byte aligned.</summary>
    public class ImGearImage
    {
        public ImGearImage(object content)
        {
            Content = content;
        }

        public object Content { get; }
    }

    public class ImGearDIB
    {
        private readonly ImGearImage image;

        public ImGearDIB(int width, int height, int bitDepth, ImGearRGBQuad[] palette, ImGearImage image)
        {
            Width = width;
            Height = height;
            BitDepth = bitDepth;
            Palette = palette;
            this.image = image;
        }

        public int Width { get; }
        public int Height { get; }
        public int BitDepth { get; }
        public ImGearRGBQuad[] Palette { get; }

        public ImGearImage GetImage()
        {
            return image;
        }
    }
}

namespace ImageGear.Formats
{
    public static class ImGearCommonFormats
    {
        public static void Initialize()
        {
            // ImageGear's Initialize registers its common file formats, but this stub registers
            // nothing and only sets the switch that lets System.Drawing run outside Windows.
            AppContext.SetSwitch("System.Drawing.EnableUnixSupport", true);
        }
    }

    public static class ImGearFileFormats
    {
        /// <summary>Loads the first frame of an image file.</summary>
        public static ImGearPage LoadPage(Stream stream)
        {
            using (Bitmap bitmap = new Bitmap(stream))
            {
                int width = bitmap.Width;
                int height = bitmap.Height;
                int bitDepth = Image.GetPixelFormatSize(bitmap.PixelFormat);
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
                byte[] rows = new byte[data.Stride * height];
                Marshal.Copy(data.Scan0, rows, 0, rows.Length);
                bitmap.UnlockBits(data);

                Color[] entries = bitmap.Palette.Entries;
                if (bitDepth == 1)
                {
                    bool[] white = new bool[2];
                    for (int i = 0; i < entries.Length && i < 2; i++)
                    {
                        white[i] = entries[i].GetBrightness() >= 0.5f;
                    }
                    object runEnds = ToRunEnds(rows, data.Stride, width, height, white);
                    return new ImGearRasterPage(new ImGearDIB(width, height, bitDepth, null, new ImGearImage(runEnds)));
                }

                ImGearRGBQuad[] palette = null;
                if ((bitmap.PixelFormat & PixelFormat.Indexed) != 0)
                {
                    palette = new ImGearRGBQuad[entries.Length];
                    for (int i = 0; i < entries.Length; i++)
                    {
                        palette[i] = new ImGearRGBQuad { Blue = entries[i].B, Green = entries[i].G, Red = entries[i].R };
                    }
                }
                return new ImGearRasterPage(new ImGearDIB(width, height, bitDepth, palette, new ImGearImage(rows)));
            }
        }

        /// <summary>
        /// Each row as run ends alternating white and black, white first: element 0 is the number of
        /// ends that follow, the last end is the width.
        /// </summary>
        private static int[][] ToRunEnds(byte[] rows, int stride, int width, int height, bool[] white)
        {
            int[][] runEnds = new int[height][];
            for (int y = 0; y < height; y++)
            {
                var ends = new System.Collections.Generic.List<int> { 0 };
                bool inWhite = true;
                for (int x = 0; x < width; x++)
                {
                    int bit = (rows[y * stride + (x >> 3)] >> (7 - (x & 7))) & 1;
                    if (white[bit] != inWhite)
                    {
                        ends.Add(x);
                        inWhite = !inWhite;
                    }
                }
                ends.Add(width);
                ends[0] = ends.Count - 1;
                runEnds[y] = ends.ToArray();
            }
            return runEnds;
        }
    }
}
