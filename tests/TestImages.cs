/*
 * Shared constants and helpers for the image tests. The assembly attribute turns off parallel runs
 * across test classes. PathOf resolves names under images in the output folder. AssertBoth
 * requires exactly two results, one per expected value, in either order, each with the matching
 * BarcodeType.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Drarivan.BarcodeXpressSdk.Tests
{
    // The images under images/ hold a Code 128 barcode (left) and a QR Code (right), made with zint.
    internal static class TestImages
    {
        public const string Code128Value = "BXP-128";
        public const string QRValue = "Drarivan QR";

        public static string PathOf(string name)
        {
            return Path.Combine(AppContext.BaseDirectory, "images", name);
        }

        public static void AssertBoth(Result[] results)
        {
            Assert.Equal(2, results.Length);
            Result code128 = Assert.Single(results, r => r.BarcodeValue == Code128Value);
            Result qr = Assert.Single(results, r => r.BarcodeValue == QRValue);
            Assert.Equal(BarcodeType.Code128Barcode, code128.BarcodeType);
            Assert.Equal(BarcodeType.QRCodeBarcode, qr.BarcodeType);
        }
    }
}
