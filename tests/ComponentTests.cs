using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using Drarivan.Loader.Net;
using Xunit;

namespace Drarivan.BarcodeXpressSdk.Tests
{
    public class ComponentTests
    {
        /// <summary>
        /// The folder constructor looks for a file of this name.
        /// AFolderWithoutAWorkerThatLoadsThrows writes a non-library under it, so that the
        /// not-found check passes and loading fails later.
        /// </summary>
        private const string WorkerName = "Drarivan.BarcodeXpress14.WorkerExportsNetCore64.ssm";

        [Fact]
        public void StartsTheEmbeddedWorkerAndTheWorkerOfAFolder()
        {
            // This is declared outside the using block so the folder can still be checked after
            // Dispose.
            string extractionFolder;
            using (BarcodeXpress fromResource = new BarcodeXpress())
            {
                Assert.Equal(EvaluationMode.Timeout, fromResource.Licensing.EvaluationMode);
                // The embedded worker is written to a new folder that only this user can open.
                Type imports = typeof(BarcodeXpress).Assembly.GetType("Drarivan.BarcodeXpressSdk.WorkerImports");
                // workerLoader and GetExtractionNameAndPath are private and reached by reflection,
                // so renaming either breaks this test at run time, not at compile time.
                object loader = imports.GetField("workerLoader", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                extractionFolder = Path.GetDirectoryName((string)loader.GetType().GetMethod("GetExtractionNameAndPath").Invoke(loader, null));
                // File.GetUnixFileMode is not supported on Windows, so this test needs a Unix-like
                // host.
                Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute, File.GetUnixFileMode(extractionFolder));
            }
            // Disposing the component must also remove the folder the worker was extracted to.
            Assert.False(Directory.Exists(extractionFolder));
            // This loads the worker copied under worker/ in the test output, not the embedded one.
            using (BarcodeXpress fromFolder = new BarcodeXpress(Path.Combine(AppContext.BaseDirectory, "worker")))
            {
                Assert.Equal(EvaluationMode.Timeout, fromFolder.Licensing.EvaluationMode);
            }
        }

        [Fact]
        public void AFolderWithoutAWorkerThatLoadsThrows()
        {
            // CreateTempSubdirectory gives a fresh, empty folder, so the first constructor finds
            // no worker file at all.
            string folder = Directory.CreateTempSubdirectory().FullName;
            Assert.Throws<WorkerLoaderException>(() => new BarcodeXpress(folder));
            File.WriteAllText(Path.Combine(folder, WorkerName), "not a library");
            // A file that exists but is not a loadable library fails with a different exception
            // type than a missing one.
            Assert.Throws<InternalErrorException>(() => new BarcodeXpress(folder));
            Directory.Delete(folder, true);
            // The half-built components are finalized now, while no worker is loaded.
            GC.Collect();
            // This blocks until those finalizers have run, so a failure in one shows up in this
            // test and not in a later one.
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Keep this list and AssertEverySettingChanged in step, since a setting added to only one
        /// of them goes untested.
        /// </summary>
        private static void ChangeEverySetting(Reader reader)
        {
            reader.AppendCheckSum = true;
            reader.MaximumBarcodes = 7;
            reader.MinimumBarcodeSize = 12;
            reader.InkColor = InkColorInfo.White;
            reader.IncludeControlCharacters = true;
            reader.Orientation = OrientationInfo.Vertical;
            reader.ReturnPossibleBarcodes = true;
            reader.Area = new Rectangle(1, 2, 30, 40);
            reader.BarcodeTypes = new[] { BarcodeType.Code39Barcode, BarcodeType.MicroQRBarcode };
            reader.AustralianPostCustomDecodeMode = AustralianPostCustomDecodeType.CTable;
            reader.RoyalMailVariableLengthDecoding = true;
            reader.ScanDistance = 3;
            reader.GrayscaleProcessing = true;
            reader.AdditionalReadingPass = true;
            reader.Code39StartStopPatternsAreMandatory = true;
        }

        private static void AssertEverySettingChanged(Reader reader)
        {
            Assert.True(reader.AppendCheckSum);
            Assert.Equal(7, reader.MaximumBarcodes);
            Assert.Equal(12, reader.MinimumBarcodeSize);
            Assert.Equal(InkColorInfo.White, reader.InkColor);
            Assert.True(reader.IncludeControlCharacters);
            Assert.Equal(OrientationInfo.Vertical, reader.Orientation);
            Assert.True(reader.ReturnPossibleBarcodes);
            Assert.Equal(new Rectangle(1, 2, 30, 40), reader.Area);
            Assert.Equal(new[] { BarcodeType.Code39Barcode, BarcodeType.MicroQRBarcode }, reader.BarcodeTypes);
            Assert.Equal(AustralianPostCustomDecodeType.CTable, reader.AustralianPostCustomDecodeMode);
            Assert.True(reader.RoyalMailVariableLengthDecoding);
            Assert.Equal(3, reader.ScanDistance);
            Assert.True(reader.GrayscaleProcessing);
            Assert.True(reader.AdditionalReadingPass);
            Assert.True(reader.Code39StartStopPatternsAreMandatory);
        }

        [Fact]
        public void EveryReaderPropertyReadsBackWhatWasSet()
        {
            using (BarcodeXpress barcodeXpress = new BarcodeXpress())
            {
                // The default is the single UnknownBarcode entry, which reads every type (see
                // BarcodeTypesAndMaximumBarcodesLimitWhatIsFound).
                Assert.Equal(new[] { BarcodeType.UnknownBarcode }, barcodeXpress.reader.BarcodeTypes);
                ChangeEverySetting(barcodeXpress.reader);
                AssertEverySettingChanged(barcodeXpress.reader);
                // Null is refused with the SDK's InvalidParameterException, whereas
                // Analyze((Stream)null) throws ArgumentNullException.
                Assert.Throws<InvalidParameterException>(() => barcodeXpress.reader.BarcodeTypes = null);
            }
        }

        [Fact]
        public void SettingsWrittenByOneComponentAreReadIntoAnother()
        {
            string settings;
            using (BarcodeXpress first = new BarcodeXpress())
            {
                ChangeEverySetting(first.reader);
                // The first component is disposed before the second is built, so only this text
                // carries the settings across.
                settings = first.WriteToStream();
            }
            using (BarcodeXpress second = new BarcodeXpress())
            {
                second.ReadFromStream(settings);
                AssertEverySettingChanged(second.reader);
            }
        }

        [Fact]
        public void MalformedSettingsTextThrowsAndChangesNothing()
        {
            using (BarcodeXpress barcodeXpress = new BarcodeXpress())
            {
                barcodeXpress.reader.MaximumBarcodes = 5;
                // Each malformed text starts with a valid MaximumBarcodes line. The value still
                // being 5 afterwards shows that a parse error applies none of the text, not just
                // the lines before the bad one.
                Assert.Throws<StreamParseErrorException>(() => barcodeXpress.ReadFromStream("MaximumBarcodes=9\nNoSuchSetting=1\n"));
                Assert.Throws<StreamParseErrorException>(() => barcodeXpress.ReadFromStream("MaximumBarcodes=9\nTraceDistance=many\n"));
                // 0 is out of range, as the MaximumBarcodes setter also refuses it.
                Assert.Throws<StreamParseErrorException>(() => barcodeXpress.ReadFromStream("MaximumBarcodes=0"));
                Assert.Equal(5, barcodeXpress.reader.MaximumBarcodes);
            }
        }

        [Fact]
        public void EvaluationModeRoundTripsAndEveryKeyIsRefused()
        {
            using (BarcodeXpress barcodeXpress = new BarcodeXpress())
            {
                // Enum.GetValues covers every member, so a new EvaluationMode is tested without
                // editing this loop.
                foreach (EvaluationMode mode in Enum.GetValues<EvaluationMode>())
                {
                    barcodeXpress.Licensing.EvaluationMode = mode;
                    Assert.Equal(mode, barcodeXpress.Licensing.EvaluationMode);
                }
                barcodeXpress.Licensing.SetSolutionName("BarcodeXpress tests");
                // SetSolutionName alone succeeds; only the key calls are expected to throw.
                Assert.Throws<InvalidLicenseException>(() => barcodeXpress.Licensing.SetOEMLicenseKey("OEM-1234-5678"));
                Assert.Throws<InvalidLicenseException>(() => barcodeXpress.Licensing.SetSolutionKey(1, 2, 3, 4));
            }
        }

        [Fact]
        public void TheWorkerRefusesAnalysisUntilReaderSwitchesToEvaluation()
        {
            using (BarcodeXpress barcodeXpress = new BarcodeXpress())
            {
                // The worker's own analyze call, as WorkerImports maps it.
                Type imports = typeof(BarcodeXpress).Assembly.GetType("Drarivan.BarcodeXpressSdk.WorkerImports");
                // The arguments are the component's BarcodeId, a null image pointer and 0.
                Delegate analyze = (Delegate)imports.GetField("WorkerAnalyzeBarcode", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                object barcodeId = typeof(BarcodeXpress).GetField("BarcodeId", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(barcodeXpress);

                // The direct call returns 9304 before Reader.Analyze and 9001 after it, even
                // though Reader.Analyze threw. The reader call therefore changes the worker's
                // state before refusing the null pointer.
                Assert.Equal(9304, analyze.DynamicInvoke(barcodeId, IntPtr.Zero, 0));
                Assert.Throws<InvalidParameterException>(() => barcodeXpress.reader.Analyze(IntPtr.Zero));
                Assert.Equal(9001, analyze.DynamicInvoke(barcodeId, IntPtr.Zero, 0));
            }
        }
    }
}
