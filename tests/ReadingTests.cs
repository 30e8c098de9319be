/*
 * Feeds the same two-barcode picture to each Analyze overload (stream, Bitmap, DIB pointer and
 * plain object) and checks that both codes come back or that the expected exception is raised.
 * DibImage exposes a ToHdib method of the kind the object overload calls. ReadDib turns a BMP file
 * into a packed DIB for the pointer and ToHdib paths.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using ImageGear.Core;
using ImageGear.Formats;
using Xunit;

namespace Drarivan.BarcodeXpressSdk.Tests
{
    // An image object of a caller's own: BarcodeXpress takes it through its ToHdib method.
    public class DibImage
    {
        /// <summary>
        /// The test expects Analyze to choose ReturnDuplicate.
        /// </summary>
        public enum HdibMode { ReturnDuplicate, TransferInternal }

        private readonly byte[] dib;

        public DibImage(byte[] dib)
        {
            this.dib = dib;
        }

        /// <summary>
        /// Null until ToHdib is called, then the mode of the latest call.
        /// </summary>
        public HdibMode? LastMode { get; private set; }

        public IntPtr ToHdib(HdibMode mode)
        {
            LastMode = mode;
            // Each call returns a new unmanaged copy of the DIB bytes.
            IntPtr hdib = Marshal.AllocHGlobal(dib.Length);
            Marshal.Copy(dib, 0, hdib, dib.Length);
            return hdib;
        }
    }

    /// <summary>
    /// Has no ToHdib method, so Analyze has nothing to call on it.
    /// </summary>
    public class NoHdibImage
    {
    }

    public class ReadingTests
    {
        private static byte[] ReadDib(string bmpFile)
        {
            byte[] bmp = File.ReadAllBytes(TestImages.PathOf(bmpFile));
            // The slice copies from offset 14 to the end, leaving info header, palette and pixels
            // as one contiguous block.
            return bmp[14..]; // a BMP file less its file header
        }

        /// <summary>
        /// Four bit depths of the same picture all read through the stream overload, including the
        /// 32-bit one that the Bitmap overload refuses.
        /// </summary>
        [Theory]
        [InlineData("two-1bit.png")]
        [InlineData("two-8bit.png")]
        [InlineData("two-24bit.png")]
        [InlineData("two-32bit.png")]
        public void ReadsBothBarcodesFromAnImageStream(string file)
        {
            using (BarcodeXpress barcodeXpress = new BarcodeXpress())
            using (FileStream stream = File.OpenRead(TestImages.PathOf(file)))
            {
                TestImages.AssertBoth(barcodeXpress.reader.Analyze(stream));
            }
        }

        [Fact]
        public void RefusesANullStreamAndA4BitImage()
        {
            using (BarcodeXpress barcodeXpress = new BarcodeXpress())
            using (FileStream stream = File.OpenRead(TestImages.PathOf("two-4bit.bmp")))
            {
                // The cast selects the Stream overload for a null argument.
                Assert.Throws<ArgumentNullException>(() => barcodeXpress.reader.Analyze((Stream)null));
                Assert.Throws<InvalidBitmapException>(() => barcodeXpress.reader.Analyze(stream));
            }
        }

        [Theory]
        [InlineData("two-1bit.png", PixelFormat.Format1bppIndexed)]
        [InlineData("two-8bit.png", PixelFormat.Format8bppIndexed)]
        [InlineData("two-24bit.png", PixelFormat.Format24bppRgb)]
        public void ReadsBothBarcodesFromABitmap(string file, PixelFormat format)
        {
            using (BarcodeXpress barcodeXpress = new BarcodeXpress())
            using (Bitmap bitmap = new Bitmap(TestImages.PathOf(file)))
            {
                // Confirms the file really loads in the format under test.
                Assert.Equal(format, bitmap.PixelFormat);
                TestImages.AssertBoth(barcodeXpress.reader.Analyze(bitmap));
            }
        }

        [Fact]
        public void RefusesABitmapOfAnotherPixelFormat()
        {
            using (BarcodeXpress barcodeXpress = new BarcodeXpress())
            using (Bitmap bitmap = new Bitmap(TestImages.PathOf("two-32bit.png")))
            {
                Assert.Equal(PixelFormat.Format32bppArgb, bitmap.PixelFormat);
                BarcodeException error = Assert.Throws<InvalidBitmapException>(() => barcodeXpress.reader.Analyze(bitmap));
                // 9003 is the number carried by a Bitmap in a pixel format that the Bitmap
                // overload refuses.
                Assert.Equal(9003, error.Number);
            }
        }

        [Fact]
        public void ReadsBothBarcodesFromADibInMemory()
        {
            byte[] dib = ReadDib("two-1bit.bmp");
            // The test owns this buffer and frees it in finally, even when an assertion throws.
            IntPtr hdib = Marshal.AllocHGlobal(dib.Length);
            try
            {
                Marshal.Copy(dib, 0, hdib, dib.Length);
                using (BarcodeXpress barcodeXpress = new BarcodeXpress())
                {
                    TestImages.AssertBoth(barcodeXpress.reader.Analyze(hdib));
                    // A zero pointer raises InvalidParameterException, not ArgumentNullException.
                    Assert.Throws<InvalidParameterException>(() => barcodeXpress.reader.Analyze(IntPtr.Zero));
                }
            }
            finally
            {
                Marshal.FreeHGlobal(hdib);
            }
        }

        [Fact]
        public void ReadsBothBarcodesFromImageObjects()
        {
            using (BarcodeXpress barcodeXpress = new BarcodeXpress())
            using (FileStream stream = File.OpenRead(TestImages.PathOf("two-1bit.png")))
            {
                ImGearRasterPage page = (ImGearRasterPage)ImGearFileFormats.LoadPage(stream);
                // Casting to object routes both images through the object overload instead of a
                // typed one.
                TestImages.AssertBoth(barcodeXpress.reader.Analyze((object)page));

                DibImage image = new DibImage(ReadDib("two-1bit.bmp"));
                TestImages.AssertBoth(barcodeXpress.reader.Analyze((object)image));
                Assert.Equal(DibImage.HdibMode.ReturnDuplicate, image.LastMode);
            }
        }

        [Fact]
        public void RefusesAnObjectOfAnotherType()
        {
            using (BarcodeXpress barcodeXpress = new BarcodeXpress())
            {
                Assert.Throws<ArgumentException>(() => barcodeXpress.reader.Analyze(new object()));
                // Neither a plain object nor one without ToHdib is accepted.
                Assert.Throws<ArgumentException>(() => barcodeXpress.reader.Analyze(new NoHdibImage()));
            }
        }
    }
}
