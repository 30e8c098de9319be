/*
 * Checks that settings on a BarcodeXpress reader change what Analyze returns for the shared
 * images, and that invalid settings surface as numbered typed exceptions. Each test builds its own
 * BarcodeXpress, changes its reader and reads through Read. Settings persist between Reads in one
 * test, so each assertion depends on the settings made before it.
 */
using System.Drawing;
using System.IO;
using System.Text;
using Xunit;

namespace Drarivan.BarcodeXpressSdk.Tests
{
    public class ReaderSettingsTests
    {
        /// <summary>
        /// Opens the named image, passes the stream to Analyze and disposes the stream afterwards.
        /// The default image holds both barcodes.
        /// </summary>
        private static Result[] Read(BarcodeXpress barcodeXpress, string file = "two-1bit.png")
        {
            using (FileStream stream = File.OpenRead(TestImages.PathOf(file)))
            {
                return barcodeXpress.reader.Analyze(stream);
            }
        }

        [Fact]
        public void AResultCarriesWhatTheWorkerReportsInReadingOrder()
        {
            using (BarcodeXpress barcodeXpress = new BarcodeXpress())
            {
                Result[] results = Read(barcodeXpress);
                // Unlike AssertBoth, this checks positions: the QR Code must come at index 0 and
                // the Code 128 at index 1.
                Assert.Equal(TestImages.QRValue, results[0].BarcodeValue);
                Result code128 = results[1];
                Assert.Equal("CODE-128", code128.BarcodeName);
                // Length, the char array and the ASCII bytes must all match the seven characters
                // of "BXP-128".
                Assert.Equal(TestImages.Code128Value.Length, code128.Length);
                Assert.Equal(TestImages.Code128Value.ToCharArray(), code128.BarcodeData);
                Assert.Equal(Encoding.ASCII.GetBytes(TestImages.Code128Value), code128.BarcodeDataAsByte);
                // Point3 is expected at the bottom-right corner of Area.
                Assert.Equal(new Point(code128.Area.Right, code128.Area.Bottom), code128.Point3);
                Assert.True(code128.ValidCheckSum);
                Assert.Equal(0, code128.NumberCheckSumChars);
                // A linear code is expected to report no mode transitions and zero 2D rows.
                Assert.Empty(code128.ModeTransitions);
                Assert.Equal(0, code128.Info2D.Rows);

                Result[] retail = Read(barcodeXpress, "retail-1bit.png");
                Assert.Equal(BarcodeType.EAN13Barcode, retail[0].BarcodeType);
                Assert.Equal("5901234123457", retail[0].BarcodeValue);
                // One check digit is expected for EAN-13, while the Code 128 above reports zero.
                Assert.Equal(1, retail[0].NumberCheckSumChars);
                Assert.Equal(BarcodeType.EAN128Barcode, retail[1].BarcodeType);
            }
        }

        [Fact]
        public void BarcodeTypesAndMaximumBarcodesLimitWhatIsFound()
        {
            using (BarcodeXpress barcodeXpress = new BarcodeXpress())
            {
                barcodeXpress.reader.BarcodeTypes = new[] { BarcodeType.Code128Barcode };
                Assert.Equal(TestImages.Code128Value, Assert.Single(Read(barcodeXpress)).BarcodeValue);

                // The image holds no EAN-13 code, so restricting to that type yields nothing.
                barcodeXpress.reader.BarcodeTypes = new[] { BarcodeType.EAN13Barcode };
                Assert.Empty(Read(barcodeXpress));

                barcodeXpress.reader.BarcodeTypes = new[] { BarcodeType.UnknownBarcode };
                // The QR Code is still found with UnknownBarcode, and a limit of 1 keeps just the
                // first result in reporting order.
                barcodeXpress.reader.MaximumBarcodes = 1;
                Assert.Equal(TestImages.QRValue, Assert.Single(Read(barcodeXpress)).BarcodeValue);
            }
        }

        [Fact]
        public void AnAreaFindsOnlyWhatIsInsideItInImageCoordinates()
        {
            using (BarcodeXpress barcodeXpress = new BarcodeXpress())
            {
                // Spans x 250 to 355 and y 10 to 120. The expected QR area, 262 to 346 by 23 to
                // 107, lies inside it and is given in whole-image coordinates, not relative to
                // Area.
                Rectangle aroundQR = new Rectangle(250, 10, 105, 110);
                barcodeXpress.reader.Area = aroundQR;
                Result qr = Assert.Single(Read(barcodeXpress));
                Assert.Equal(TestImages.QRValue, qr.BarcodeValue);
                Assert.Equal(new Rectangle(262, 23, 84, 84), qr.Area);
                Assert.True(aroundQR.Contains(qr.Point1) && aroundQR.Contains(qr.Point3));
            }
        }

        [Fact]
        public void WhiteInkReadsLightBarsOnDark()
        {
            using (BarcodeXpress barcodeXpress = new BarcodeXpress())
            {
                // With the default ink, the inverted image yields no results.
                Assert.Empty(Read(barcodeXpress, "inverted-1bit.png"));
                barcodeXpress.reader.InkColor = InkColorInfo.White;
                TestImages.AssertBoth(Read(barcodeXpress, "inverted-1bit.png"));
            }
        }

        [Fact]
        public void OrientationAndScanDistanceChooseTheScanLines()
        {
            using (BarcodeXpress barcodeXpress = new BarcodeXpress())
            {
                barcodeXpress.reader.BarcodeTypes = new[] { BarcodeType.Code128Barcode };
                barcodeXpress.reader.Orientation = OrientationInfo.Vertical;
                Assert.Empty(Read(barcodeXpress));
                barcodeXpress.reader.Orientation = OrientationInfo.Horizontal;
                // everyRow is the confidence at the default scan distance; a distance of 10 must
                // give a strictly lower value.
                int everyRow = Assert.Single(Read(barcodeXpress)).Confidence;
                barcodeXpress.reader.ScanDistance = 10;
                Assert.True(Assert.Single(Read(barcodeXpress)).Confidence < everyRow);
            }
        }

        [Fact]
        public void WorkerStatusesBecomeTypedExceptions()
        {
            using (BarcodeXpress barcodeXpress = new BarcodeXpress())
            {
                // Both out-of-range values are refused by the setters themselves, before any Read.
                Assert.Equal(9002, Assert.Throws<ParameterOutOfRangeException>(() => barcodeXpress.reader.MaximumBarcodes = 0).Number);
                Assert.Equal(9002, Assert.Throws<ParameterOutOfRangeException>(() => barcodeXpress.reader.ScanDistance = 0).Number);
                // The setter accepts this rectangle; error 9015 comes only when Analyze runs.
                barcodeXpress.reader.Area = new Rectangle(300, 100, 100, 50);
                Assert.Equal(9015, Assert.Throws<InvalidAreaException>(() => Read(barcodeXpress)).Number);
            }
        }
    }
}
