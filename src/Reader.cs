/*
 * Wraps a native worker handle so images can be scanned for barcodes and recognition options read
 * or changed. The Analyze overloads turn their input into either a pixel buffer with its
 * dimensions, stride and palette, or a raw handle. They then call the worker's analyze function
 * and retry once after SwitchToUnlicensedEvaluationMode when the first status is 9304. Any non-OK
 * status goes to ErrorHandler.HandleBarcodeError, and one Result is built per detected barcode by
 * index. Each option property is a thin pair of worker get and set calls keyed by the same handle,
 * so options set beforehand shape the next Analyze.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security;
using System.Text;
using BitStack = System.Collections.Generic.Stack<bool> ;
using Drarivan.BarcodeXpressSdk;


//! Main namespace for the .NET barcode reader.

namespace Drarivan.BarcodeXpressSdk {
    //! Reader class provides functions for barcode recognition.
    /*! This is the object that provides functions for barcode recognition, and also for initializing reader options.
        */
    public class Reader
    {
        // private Attributes.
        private IntPtr BarcodeId = IntPtr.Zero;
        /*!
        \brief  Constructor.
        \param  instanceID The id of the new reader istance.

        \return Reader				A new instance of reader

        <B>DESCRIPTION:</B> This is the object that provides functions for barcode recognition, 
        and also for initializing reader options.
        */
        public Reader(IntPtr instanceID)
        {
            // The handle is stored without validation and is never released by this class. Every
            // worker call in the Reader passes it back as the first argument, so any problem with
            // it surfaces only through the status of a later call.
            BarcodeId = instanceID;
        }

        /*!
        \brief  Analyze the stream to search for barcodes and initialize barcode objects that is attached 
                 to the Reader interface.

        \param  imageStream Stream object to be analyzed.  
        \return Result[]				Array of Result objects.

        */
        public Result[] Analyze(Stream imageStream)
        {
            // Check for passed objects.
            if (imageStream == null)
            {
                // A null stream is rejected here, before BitmapConverter.Convert or any unmanaged
                // allocation runs.
                throw new ArgumentNullException("imageStream");
            }

            //Convert stream to bitmap.
            BxBitmap bxBmp = BitmapConverter.Convert(imageStream);

            //We need to create local copies of the data because they can't be exposed as properties.
            byte[] bitmapDataArray = bxBmp.Data;
            int bitmapWidth = bxBmp.Width;
            int bitmapHeight = bxBmp.Height;
            int bitmapBitsPerPixel = bxBmp.BitsPerPixel;
            // invert is fixed at 0 on this path. Only the System.Drawing.Bitmap overload derives
            // it, from the 1bpp palette.
            int invert = 0;
            int[] bitmapArgbPalette = bxBmp.Palette;
            // Stride is the byte length of one scan line. It can exceed Width times bytes per
            // pixel because of row padding, so the worker receives it separately to step from row
            // to row.
            int bitmapScanLineSize = bxBmp.Stride;

            //Create a copiable pointer.  Also, alloc memory for the data as an unmanaged resource.
            IntPtr unmanagedArrayPointer = Marshal.AllocHGlobal(bitmapDataArray.Length);

            //Copy the data to the unmanaged memory array.
            Marshal.Copy(bitmapDataArray, 0, unmanagedArrayPointer, bitmapDataArray.Length);
            // No initial value is needed because the out parameter of the first worker call
            // assigns barcodeCount before anything reads it.
            int barcodeCount;
            // The worker takes height before width; keep this argument order identical in the
            // retry below, which must describe the same buffer.
            int status = WorkerImports.WorkerAnalyzeBarcodeBitmap(BarcodeId,
                                                                       bitmapHeight,
                                                                       bitmapWidth,
                                                                       bitmapScanLineSize,
                                                                       invert,
                                                                       unmanagedArrayPointer,
                                                                       out barcodeCount,
                                                                       bitmapBitsPerPixel,
                                                                       bitmapArgbPalette,
                                                                       bitmapArgbPalette.Length);
            // Status 9304 triggers one mode switch and a single retry with identical arguments.
            // The unmanaged buffer is still needed by that retry, which is why FreeHGlobal comes
            // only after this block.
            if (status == 9304) {
                status = WorkerImports.SwitchToUnlicensedEvaluationMode(BarcodeId);
                if (status != (int)BarcodeStatus.Status_OK) {
                    // When the switch itself fails, its own status is replaced by 9014 and the
                    // retry is skipped, so barcodeCount keeps the value from the first call.
                    status = 9014;
                } else {
                    status = WorkerImports.WorkerAnalyzeBarcodeBitmap(BarcodeId,
                                                                       bitmapHeight,
                                                                       bitmapWidth,
                                                                       bitmapScanLineSize,
                                                                       invert,
                                                                       unmanagedArrayPointer,
                                                                       out barcodeCount,
                                                                       bitmapBitsPerPixel,
                                                                       bitmapArgbPalette,
                                                                       bitmapArgbPalette.Length);
                }
                // Trace: first call 9304, switch OK, retry 9011 gives 9014; a retry returning OK
                // leaves status OK and barcodeCount taken from the retry. This remap sits inside
                // the 9304 branch, so a 9011 from the first call is passed on unchanged.
                if (status == 9011) {
                    status = 9014;
                }
            }
            //We must clean up the memory allocated for the unmanaged memory heap here.
            Marshal.FreeHGlobal(unmanagedArrayPointer);

            // First-call failures and remapped statuses all land here. Errors are reported with
            // the reader's handle, unlike the property accessors, which pass IntPtr.Zero.
            if (status != ((int)BarcodeStatus.Status_OK))
            {
                ErrorHandler.HandleBarcodeError(status, BarcodeId);
            }

            // The array is sized from the count written by the last worker call that ran. A count
            // of 0 yields an empty array, not null.
            Result[] results = new Result[barcodeCount];
            for (int i = 0; i < barcodeCount; i++)
            {
                Result result = new Result();

                // FillResult pulls the i-th detection from the worker by index, so indices run
                // from 0 to barcodeCount - 1; a count of 3 fills results[0], results[1] and
                // results[2].
                result.FillResult(BarcodeId, i);
                results.SetValue(result, i);
            }

            return results;
        }
        /*!
        \brief  Analyze System.Drawing.Bitmap.

        \param  bitmap Drawing.Bitmap to be analyzed.  
        \return Result[]				Array of Result objects.

        */
        [Obsolete("System.Drawing.Bitmap objects cannot be instantiated on non-Windows platforms when targeting .NET 7.0 and later. This method will only work on Windows, and will be removed in a future release. Use a different overload instead.")]
        public Result[] Analyze(System.Drawing.Bitmap bitmap)
        {
            int status = (int)BarcodeStatus.Status_OK;
            int barcodeCount = 0;
            // Check for passed objects.
            if (bitmap == null)
            {
                // A null bitmap is rejected before its palette or pixel format is touched.
                throw new ArgumentNullException("bitmap");
            }
            // Retrieve the image attributes.
            int invert = 0;

            int bitsperpixel = 0;
            // The palette is copied to ARGB ints before the format check, so the copy happens for
            // every format. For a 24bpp image it is normally zero-length, and the worker then
            // receives an empty array with length 0.
            int[] ArgbPalette = new int[bitmap.Palette.Entries.Length];
            for (int j = 0; j < ArgbPalette.Length; j++) {
                ArgbPalette[j] = bitmap.Palette.Entries[j].ToArgb();
            }

            // Only three pixel formats are accepted. The bit depth chosen here tells the worker
            // how to read Scan0 and the palette.
            switch (bitmap.PixelFormat)
            {
                case System.Drawing.Imaging.PixelFormat.Format1bppIndexed:


                    bitsperpixel = 1;
                    // Check for white on black.
                    Color c1 = bitmap.Palette.Entries[0];
                    Color c2 = bitmap.Palette.Entries[1];

                    // invert becomes 1 when palette entry 0 is brighter than entry 1. Example:
                    // [White, Black] gives brightness 1.0 > 0.0, so invert = 1; [Black, White] or
                    // equal brightness leaves it at 0.
                    if (c1.GetBrightness() > c2.GetBrightness())
                    {
                        invert = 1;
                    }

                    break;
                case System.Drawing.Imaging.PixelFormat.Format8bppIndexed:

                    // 8bpp indexed keeps invert at 0; the copied palette carries the colour of
                    // each index.
                    bitsperpixel = 8;

                    break;
                case System.Drawing.Imaging.PixelFormat.Format24bppRgb:

                    // 24bpp RGB stores colour per pixel, so there is no palette to inspect and
                    // invert stays 0.
                    bitsperpixel = 24;

                    break;
                default:
                    // Any other format, such as 32bpp ARGB, is reported as 9003 without a handle.
                    // If HandleBarcodeError returns rather than throwing, the caller receives an
                    // empty array and the worker is never called.
                    ErrorHandler.HandleBarcodeError(9003, IntPtr.Zero);
                    return new Result[0];
            }
            // Lock bitmap into memory, and get a copy of the bitmaps data.
            var rectangle = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);
            // LockBits over the whole image in its own pixel format gives Scan0, a pointer the
            // worker reads directly. No managed copy or HGlobal allocation is made, but the lock
            // must be held until both worker calls finish.
            var bitmapData1 = bitmap.LockBits(rectangle, System.Drawing.Imaging.ImageLockMode.ReadWrite, bitmap.PixelFormat);
            // The stride comes from the lock rather than being computed. GDI+ pads rows to a
            // multiple of 4 bytes, so a 24bpp image 10 pixels wide has 30 bytes of pixels and a
            // stride of 32.
            int bitmapScanLineSize = bitmapData1.Stride;


            // Call worker analyze method.
            status = WorkerImports.WorkerAnalyzeBarcodeBitmap(BarcodeId,
                                                                  bitmapData1.Height,
                                                                  bitmap.Width,
                                                                  bitmapScanLineSize,
                                                                  invert,
                                                                  bitmapData1.Scan0,
                                                                  out barcodeCount,
                                                                  bitsperpixel,
                                                                  ArgbPalette,
                                                                  ArgbPalette.Length);
            // This is the same one-time fallback as the stream overload: switch on 9304, then
            // retry against the same locked pixels.
            if (status == 9304)
            {
                status = WorkerImports.SwitchToUnlicensedEvaluationMode(BarcodeId);
                if (status != (int)BarcodeStatus.Status_OK)
                {
                    status = 9014;
                }
                else
                {
                    status = WorkerImports.WorkerAnalyzeBarcodeBitmap(BarcodeId,
                                                                      bitmapData1.Height,
                                                                      bitmap.Width,
                                                                      bitmapScanLineSize,
                                                                      invert,
                                                                      bitmapData1.Scan0,
                                                                      out barcodeCount,
                                                                      bitsperpixel,
                                                                      ArgbPalette,
                                                                      ArgbPalette.Length);
                }
                // A failed switch or a retry status of 9011 both become 9014, so the caller sees
                // one status for either outcome.
                if (status == 9011)
                {
                    status = 9014;
                }
            }
            // Release the copy of the data in memory.
            bitmap.UnlockBits(bitmapData1);

            // If error occurred, raise exception.
            if (status != ((int)BarcodeStatus.Status_OK))
            {
                // This check runs only after UnlockBits, so the bitmap is already unlocked when
                // HandleBarcodeError is called.
                ErrorHandler.HandleBarcodeError(status, BarcodeId);
            }

            // Create result array, and populate it.
            Result[] results = new Result[barcodeCount];
            // The fill loop is the same as in the other overloads: one Result per reported index,
            // in the worker's order.
            for (int j = 0; j < barcodeCount; j++)
            {
                Result result = new Result();

                result.FillResult(BarcodeId, j);
                results.SetValue(result, j);
            }

            return results;
        }
        /*!
        \brief  Analyze FromHdib.

        \param  hdIB hdib to be analyzed.  
        \return Result[]				Array of Result objects.

        */
        public Result[] Analyze(IntPtr hdIB)
        {
            int status = (int)BarcodeStatus.Status_OK;
            int barcodeCount = 0;


            // The handle goes straight to WorkerAnalyzeBarcode with no null check. No dimensions,
            // stride, palette or invert flag are passed, only the handle and the count out
            // parameter.
            status = WorkerImports.WorkerAnalyzeBarcode(BarcodeId, hdIB, out barcodeCount);
            // The retry here uses the same 9304 switch and 9011-to-9014 mapping as the bitmap
            // overloads, but repeats WorkerAnalyzeBarcode on the same handle.
            if (status == 9304)
            {
                status = WorkerImports.SwitchToUnlicensedEvaluationMode(BarcodeId);
                if (status != (int)BarcodeStatus.Status_OK)
                {
                    status = 9014;
                }
                else
                {
                    status = WorkerImports.WorkerAnalyzeBarcode(BarcodeId, hdIB, out barcodeCount);
                }
                if (status == 9011)
                {
                    status = 9014;
                }
            }
            // If error occurred, raise exception.
            if (status != ((int)BarcodeStatus.Status_OK))
            {
                // Reported with the reader's handle; when no error is raised, barcodeCount is the
                // count from whichever analyze call ran last.
                ErrorHandler.HandleBarcodeError(status, BarcodeId);
            }

            // Populate result.
            Result[] results = new Result[barcodeCount];
            for (int i = 0; i < barcodeCount; i++)
            {
                Result result = new Result();

                // Each Result reads its own detection from the worker by index after analysis; the
                // analyze call itself only returns the count.
                result.FillResult(BarcodeId, i);
                results.SetValue(result, i);
            }

            return results;
        }

		/*! This method locates all of the barcodes in the input image.
        /param Target The ImageGear raster page or Winimaging IntPtr to be analyzed
        */

        public Result[] Analyze(Object Target) {
            // Overloads are chosen at compile time, so only arguments statically typed as object
            // reach this method. A Stream or Bitmap passed through an object variable is tested
            // here and, not being an ImGearRasterPage, goes down the HDIB path below.
            if (Target is ImageGear.Core.ImGearRasterPage) {
                int status = (int)BarcodeStatus.Status_OK;
                int nBarcodeCount = 0;

                // The is-test above guarantees the as-cast yields a non-null page, which is
                // converted to the same BxBitmap shape the stream overload uses.
                BxBitmap bxBmp = BitmapConverter.ConvertImGearRasterPage(Target as ImageGear.Core.ImGearRasterPage);
                //We need to create local copies of the data because they can't be exposed as properties.
                byte[] bitmapDataArray = bxBmp.Data;
                int bitmapWidth = bxBmp.Width;
                int bitmapHeight = bxBmp.Height;
                int bitmapBitsPerPixel = bxBmp.BitsPerPixel;
                // As on the stream path, invert is not derived from the converted page and stays
                // 0.
                int invert = 0;
                int[] bitmapArgbPalette = bxBmp.Palette;
                int bitmapScanLineSize = bxBmp.Stride;

                //Create a copiable pointer.  Also, alloc memory for the data as an unmanaged resource.
                IntPtr unmanagedArrayPointer = Marshal.AllocHGlobal(bitmapDataArray.Length);

                //Copy the data to the unmanaged memory array.
                Marshal.Copy(bitmapDataArray, 0, unmanagedArrayPointer, bitmapDataArray.Length);

                // This follows the stream overload's path: the converted pixels are copied to
                // HGlobal memory and passed with height before width.
                status = WorkerImports.WorkerAnalyzeBarcodeBitmap(BarcodeId,
                                                                      bitmapHeight,
                                                                      bitmapWidth,
                                                                      bitmapScanLineSize,
                                                                      invert,
                                                                      unmanagedArrayPointer,
                                                                      out nBarcodeCount,
                                                                      bitmapBitsPerPixel,
                                                                      bitmapArgbPalette,
                                                                      bitmapArgbPalette.Length);
                // The unmanaged buffer stays allocated across this switch-and-retry block and is
                // freed only after it.
                if (status == 9304) {
                    status = WorkerImports.SwitchToUnlicensedEvaluationMode(BarcodeId);
                    if (status != (int)BarcodeStatus.Status_OK) {
                        status = 9014;
                    } else {
                        status = WorkerImports.WorkerAnalyzeBarcodeBitmap(BarcodeId,
                                                                          bitmapHeight,
                                                                          bitmapWidth,
                                                                          bitmapScanLineSize,
                                                                          invert,
                                                                          unmanagedArrayPointer,
                                                                          out nBarcodeCount,
                                                                          bitmapBitsPerPixel,
                                                                          bitmapArgbPalette,
                                                                          bitmapArgbPalette.Length);
                    }
                    // Within the 9304 branch, a retry status of 9011 is reported as 9014, matching
                    // the other overloads.
                    if (status == 9011) {
                        status = 9014;
                    }
                }

                //We must clean up the memory allocated for the unmanaged memory heap here.
                Marshal.FreeHGlobal(unmanagedArrayPointer);

                // The buffer has been freed before any error is reported, so HandleBarcodeError
                // never runs while it is still allocated.
                if (status != ((int)BarcodeStatus.Status_OK)) {
                    ErrorHandler.HandleBarcodeError(status, BarcodeId);
                }

                // Results are built from the count of the last analyze call that ran, one per
                // index.
                Result[] results = new Result[nBarcodeCount];
                for (int i = 0; i < nBarcodeCount; i++) {
                    Result result = new Result();

                    result.FillResult(BarcodeId, i);
                    results.SetValue(result, i);
                }

                return results;
            }
            // Assume object is an HDIB.
            return Drarivan.HdibMethods.HdibMethods.ApplyTo<Result[]>((IntPtr x) => {
                // x is statically an IntPtr, so this binds to Analyze(IntPtr) and does not recurse
                // into this overload. ApplyTo's type argument makes the lambda's Result[] the
                // return value.
                return this.Analyze(x);
            }, Target);
        }
        /*!
          \brief  Sets or retrieves whether the checksum is appended.
        */
        public bool AppendCheckSum
        {
            set
            {
                int result = 0;

                // Convert.ToInt32 maps true to 1 and false to 0 for the worker.
                result = WorkerImports.WorkerSetAppendCheckSum(BarcodeId, Convert.ToInt32(value));
                if (result != (int)BarcodeStatus.Status_OK)
                {
                    // Property errors are reported with IntPtr.Zero instead of the reader handle,
                    // a pattern shared by every accessor below.
                    ErrorHandler.HandleBarcodeError(result, IntPtr.Zero);
                }
            }
            get
            {
                int result = 0;
                int appendCheckSum = 0;

                // The worker writes the flag as an int through the out parameter.
                result = WorkerImports.WorkerGetAppendCheckSum(BarcodeId, out appendCheckSum);
                if (result != (int)BarcodeStatus.Status_OK)
                {
                    ErrorHandler.HandleBarcodeError(result, IntPtr.Zero);
                }
                // Convert.ToBoolean treats any nonzero int as true, so a worker value of 2 still
                // reads as true.
                return Convert.ToBoolean(appendCheckSum);
            }
        }
        /*!
          \brief  Sets or retrieves the maximum number of barcodes to analyze.
        */
        public int MaximumBarcodes
        {
            set
            {
                int result = 0;

                // The value is forwarded unchecked; any range limit shows up only as the worker's
                // returned status.
                result = WorkerImports.WorkerSetMaximumBarcodes(BarcodeId, value);
                if (result != (int)BarcodeStatus.Status_OK)
                {
                    ErrorHandler.HandleBarcodeError(result, IntPtr.Zero);
                }
            }
            get
            {
                int result = 0;
                int maximumBarcodes = 0;

                result = WorkerImports.WorkerGetMaximumBarcodes(BarcodeId, out maximumBarcodes);
                if (result != (int)BarcodeStatus.Status_OK)
                {
                    ErrorHandler.HandleBarcodeError(result, IntPtr.Zero);
                }
                // If HandleBarcodeError returns after a failure, the getter still returns whatever
                // value the out parameter holds.
                return maximumBarcodes;
            }
        }

        /*!
          \brief  Sets or retrieves the minimum barcode size.
        */
        public int MinimumBarcodeSize
        {
            set
            {
                int result = 0;

               // No range check happens on this side; zero or negative sizes reach the worker as
               // given.
               result = WorkerImports.WorkerSetMinimumBarcodeSize(BarcodeId, value);
                if (result != (int)BarcodeStatus.Status_OK)
                {
                    ErrorHandler.HandleBarcodeError(result, IntPtr.Zero);
                }
            }
            get
            {
                int result = 0;
                int minimumBarcodeSize = 0;

                result = WorkerImports.WorkerGetMinimumBarcodeSize(BarcodeId, out minimumBarcodeSize);
                if (result != (int)BarcodeStatus.Status_OK)
                {
                    ErrorHandler.HandleBarcodeError(result, IntPtr.Zero);
                }
                return minimumBarcodeSize;
            }
        }

        /*!
          \brief  Sets or retrieves the ink color of the barcode image.
        */
        public InkColorInfo InkColor
        {
            set
            {
                int result = 0;

                // Convert.ToInt32 on an enum yields its underlying numeric value, which is what
                // the worker stores.
                result = WorkerImports.WorkerSetInkColor(BarcodeId, Convert.ToInt32(value));
                if (result != (int)BarcodeStatus.Status_OK)
                {
                    ErrorHandler.HandleBarcodeError(result, IntPtr.Zero);
                }
            }
            get
            {
                int result = 0;
                int inkColor = 0;

                result = WorkerImports.WorkerGetInkColor(BarcodeId, out inkColor);
                if (result != (int)BarcodeStatus.Status_OK)
                {
                    ErrorHandler.HandleBarcodeError(result, IntPtr.Zero);
                }
                // The cast accepts any int, so a worker value with no matching InkColorInfo member
                // comes back as an unnamed enum value rather than being rejected.
                return (InkColorInfo)inkColor;
            }
        }

        /*!
          \brief  Sets or retrieves whether to include control characters in the data string.
        */
        public bool IncludeControlCharacters
        {
            set
            {
                int result = 0;

                // The flag is sent as 1 or 0, and the getter reads any nonzero value back as true.
                result = WorkerImports.WorkerSetIncludeControlCharacters(BarcodeId, Convert.ToInt32(value));
                if (result != (int)BarcodeStatus.Status_OK)
                {
                    ErrorHandler.HandleBarcodeError(result, IntPtr.Zero);
                }

            }
            get
            {
                int result = 0;
                int includeControlCharacters = 0;

                result = WorkerImports.WorkerGetIncludeControlCharacters(BarcodeId, out includeControlCharacters);
                if (result != (int)BarcodeStatus.Status_OK)
                {
                    ErrorHandler.HandleBarcodeError(result, IntPtr.Zero);
                }
                return Convert.ToBoolean(includeControlCharacters);
            }
        }

        /*!
          \brief  Sets or retrieves the orientation of barcodes to recognize.
        */
        public OrientationInfo Orientation
        {
            set
            {
                int result = 0;

                // The enum's numeric value is sent, so enum values must match the worker's
                // numbering.
                result = WorkerImports.WorkerSetOrientation(BarcodeId, Convert.ToInt32(value));
                if (result != (int)BarcodeStatus.Status_OK)
                {
                    ErrorHandler.HandleBarcodeError(result, IntPtr.Zero);
                }

            }
            get
            {
                int result = 0;
                int orientation = 0;

                result = WorkerImports.WorkerGetOrientation(BarcodeId, out orientation);
                if (result != (int)BarcodeStatus.Status_OK)
                {
                    ErrorHandler.HandleBarcodeError(result, IntPtr.Zero);
                }
                // As with InkColor, the cast performs no check that the returned int is a defined
                // OrientationInfo value.
                return (OrientationInfo)orientation;
            }
        }

        /*!
          \brief  Sets or retrieves a flag whether to return possible types of barcode.
        */
        public bool ReturnPossibleBarcodes
        {
            set
            {

                int result = 0;
                // The flag is sent as 1 or 0, and the getter below treats any nonzero value as
                // true.
                result = WorkerImports.WorkerSetReturnPossibleBarcodes(BarcodeId, Convert.ToInt32(value));
                if (result != (int)BarcodeStatus.Status_OK)
                {
                    ErrorHandler.HandleBarcodeError(result, IntPtr.Zero);
                }
            }
            get
            {
                int result = 0;
                int PossibleBarcodes = 0;

                result = WorkerImports.WorkerGetReturnPossibleBarcodes(BarcodeId, out PossibleBarcodes);
                if (result != (int)BarcodeStatus.Status_OK)
                {
                    ErrorHandler.HandleBarcodeError(result, IntPtr.Zero);
                }
                return Convert.ToBoolean(PossibleBarcodes);
            }

        }

        /*!
          \brief  Sets or retrieves rectangular region of interest where to search for barcodes.
        */

        public Rectangle Area
        {
            set
            {
                int result = 0;
                // The rectangle is sent as four ints: X and Y as the left and top edges, then
                // width and height. Right and Bottom are derived and not sent.
                result = WorkerImports.WorkerSetArea(BarcodeId, value.X, value.Y, value.Width, value.Height);
                if (result != (int)BarcodeStatus.Status_OK)
                {
                    ErrorHandler.HandleBarcodeError(result, IntPtr.Zero);
                }
            }
            get
            {
                int result = 0;
                int Left = 0;
                int Top = 0;
                int iwidth = 0;
                int iheight = 0;

                // Example: left 10, top 20, width 300 and height 100 come back as a Rectangle
                // whose Right is 310 and Bottom is 120.
                result = WorkerImports.WorkerGetArea(BarcodeId, out Left, out Top, out iwidth, out iheight);
                if (result != (int)BarcodeStatus.Status_OK)
                {
                    ErrorHandler.HandleBarcodeError(result, IntPtr.Zero);
                }
                return new Rectangle(Left, Top, iwidth, iheight);

            }
        }

        /*!
          \brief  Sets or retrieves the barcode types to be detected
        */
         public Array BarcodeTypes {
            set {
                int result = (int)BarcodeStatus.Status_OK;
                long l_BarcodeTypes = 0;

                // A null array is reported as status 9001, and the return keeps the worker's
                // current types unchanged.
                if (value == null) {
                    ErrorHandler.HandleBarcodeError(9001, IntPtr.Zero);
                    return;
                }
                // GetLength(0) counts elements along the first dimension, which for the expected
                // one-dimensional array is its length.
                int count = value.GetLength(0);

                for (int i = 0; i < count; i++) {
                    // Each type adds its own power of two, building a bit mask: the k-th case sets
                    // bit k, from 1 for Industry2of5Barcode up to 2^34 for MicroQRBarcode. Values
                    // matching no case, such as UnknownBarcode, add nothing.
                    switch ((BarcodeType)value.GetValue(i)) {
                    case BarcodeType.Industry2of5Barcode:
                        l_BarcodeTypes += 1;
                        break;
                    case BarcodeType.Interleaved2of5Barcode:
                        l_BarcodeTypes += 2;
                        break;
                    case BarcodeType.IATA2of5Barcode:
                        l_BarcodeTypes += 4;
                        break;
                    case BarcodeType.DataLogic2of5Barcode:
                        l_BarcodeTypes += 8;
                        break;
                    case BarcodeType.Invert2of5Barcode:
                        l_BarcodeTypes += 16;
                        break;
                    case BarcodeType.BCDMatrixBarcode:
                        l_BarcodeTypes += 32;
                        break;
                    case BarcodeType.Matrix2of5Barcode:
                        l_BarcodeTypes += 64;
                        break;
                    case BarcodeType.Code32Barcode:
                        l_BarcodeTypes += 128;
                        break;
                    case BarcodeType.Code39Barcode:
                        l_BarcodeTypes += 256;
                        break;
                    case BarcodeType.CodabarBarcode:
                        l_BarcodeTypes += 512;
                        break;
                    case BarcodeType.Code93Barcode:
                        l_BarcodeTypes += 1024;
                        break;
                    case BarcodeType.Code128Barcode:
                        l_BarcodeTypes += 2048;
                        break;
                    case BarcodeType.EAN13Barcode:
                        l_BarcodeTypes += 4096;
                        break;
                    case BarcodeType.EAN8Barcode:
                        l_BarcodeTypes += 8192;
                        break;
                    case BarcodeType.UPCABarcode:
                        l_BarcodeTypes += 16384;
                        break;
                    case BarcodeType.UPCEBarcode:
                        l_BarcodeTypes += 32768;
                        break;
                    case BarcodeType.Add5Barcode:
                        l_BarcodeTypes += 65536;
                        break;
                    case BarcodeType.Add2Barcode:
                        l_BarcodeTypes += 131072;
                        break;
                    case BarcodeType.EAN128Barcode:
                        l_BarcodeTypes += 262144;
                        break;
                    case BarcodeType.PatchCodeBarcode:
                        l_BarcodeTypes += 524288;
                        break;
                    case BarcodeType.PostNetBarcode:
                        l_BarcodeTypes += 1048576;
                        break;
                    case BarcodeType.PDF417Barcode:
                        l_BarcodeTypes += 2097152;
                        break;
                    case BarcodeType.DataMatrixBarcode:
                        l_BarcodeTypes += 4194304;
                        break;
                    case BarcodeType.Code39ExtendedBarcode:
                        l_BarcodeTypes += 8388608;
                        break;
                    case BarcodeType.Code93ExtendedBarcode:
                        l_BarcodeTypes += 16777216;
                        break;
                    case BarcodeType.QRCodeBarcode:
                        l_BarcodeTypes += 33554432;
                        break;
                    case BarcodeType.IntelligentMailBarcode:
                        l_BarcodeTypes += 67108864;
                        break;
                    case BarcodeType.RoyalPost4StateBarcode:
                        l_BarcodeTypes += 134217728;
                        break;
                    case BarcodeType.AustralianPost4StateBarcode:
                        l_BarcodeTypes += 268435456;
                        break;
                    case BarcodeType.AztecBarcode:
                        l_BarcodeTypes += 536870912;
                        break;
                    case BarcodeType.GS1DataBarBarcode:
                        l_BarcodeTypes += 1073741824;
                        break;
                    case BarcodeType.UPU4StateBarcode:
                        // From this constant onward the values exceed int range, which is why the
                        // mask is held in a long.
                        l_BarcodeTypes += 2147483648;
                        break;
                    case BarcodeType.MicroPDF417Barcode:
                        l_BarcodeTypes += 4294967296;
                        break;
                    case BarcodeType.PlanetBarcode:
                        l_BarcodeTypes += 8589934592;
                        break;
                    case BarcodeType.MicroQRBarcode:
                        l_BarcodeTypes += 17179869184;
                        break;
                    }
                }
                // Example: {Code39Barcode, QRCodeBarcode} gives 256 + 33554432 = 33554688; an
                // empty array sends 0.
                result = WorkerImports.WorkerSetBarcodeTypes(BarcodeId, l_BarcodeTypes);

                if (result != (int)BarcodeStatus.Status_OK) {
                    ErrorHandler.HandleBarcodeError(result, IntPtr.Zero);
                }
            }
            get {
                int result = (int)BarcodeStatus.Status_OK;
                long l_BarcodeTypes = 0;
                int count = 0;

                // The worker returns the same long bit mask the setter sends.
                result = WorkerImports.WorkerGetBarcodeTypes(BarcodeId, out l_BarcodeTypes);

                if (result != (int)BarcodeStatus.Status_OK) {
                    ErrorHandler.HandleBarcodeError(result, IntPtr.Zero);
                }
                // This scratch array has one slot per bit of the long mask, so even a fully set
                // mask cannot overflow it; the result is trimmed to count at the end.
                Array types = new BarcodeType[64];

                for (int i = 0; i < types.Length; i++) {
                    // Each pass isolates bit i, and the case constants are the powers of two the
                    // setter adds. Set bits are therefore decoded in ascending order, a zero
                    // result matches no case, and bits 35 to 63 match none and are dropped.
                    switch (l_BarcodeTypes & (1L << i)) {
                    case 1:
                        types.SetValue(BarcodeType.Industry2of5Barcode, count);
                        count++;
                        break;
                    case 2:
                        types.SetValue(BarcodeType.Interleaved2of5Barcode, count);
                        count++;
                        break;
                    case 4:
                        types.SetValue(BarcodeType.IATA2of5Barcode, count);
                        count++;
                        break;
                    case 8:
                        types.SetValue(BarcodeType.DataLogic2of5Barcode, count);
                        count++;
                        break;
                    case 16:
                        types.SetValue(BarcodeType.Invert2of5Barcode, count);
                        count++;
                        break;
                    case 32:
                        types.SetValue(BarcodeType.BCDMatrixBarcode, count);
                        count++;
                        break;
                    case 64:
                        types.SetValue(BarcodeType.Matrix2of5Barcode, count);
                        count++;
                        break;
                    case 128:
                        types.SetValue(BarcodeType.Code32Barcode, count);
                        count++;
                        break;
                    case 256:
                        types.SetValue(BarcodeType.Code39Barcode, count);
                        count++;
                        break;
                    case 512:
                        types.SetValue(BarcodeType.CodabarBarcode, count);
                        count++;
                        break;
                    case 1024:
                        types.SetValue(BarcodeType.Code93Barcode, count);
                        count++;
                        break;
                    case 2048:
                        types.SetValue(BarcodeType.Code128Barcode, count);
                        count++;
                        break;
                    case 4096:
                        types.SetValue(BarcodeType.EAN13Barcode, count);
                        count++;
                        break;
                    case 8192:
                        types.SetValue(BarcodeType.EAN8Barcode, count);
                        count++;
                        break;
                    case 16384:
                        types.SetValue(BarcodeType.UPCABarcode, count);
                        count++;
                        break;
                    case 32768:
                        types.SetValue(BarcodeType.UPCEBarcode, count);
                        count++;
                        break;
                    case 65536:
                        types.SetValue(BarcodeType.Add5Barcode, count);
                        count++;
                        break;
                    case 131072:
                        types.SetValue(BarcodeType.Add2Barcode, count);
                        count++;
                        break;
                    case 262144:
                        types.SetValue(BarcodeType.EAN128Barcode, count);
                        count++;
                        break;
                    case 524288:
                        types.SetValue(BarcodeType.PatchCodeBarcode, count);
                        count++;
                        break;
                    case 1048576:
                        types.SetValue(BarcodeType.PostNetBarcode, count);
                        count++;
                        break;
                    case 2097152:
                        types.SetValue(BarcodeType.PDF417Barcode, count);
                        count++;
                        break;
                    case 4194304:
                        types.SetValue(BarcodeType.DataMatrixBarcode, count);
                        count++;
                        break;
                    case 8388608:
                        types.SetValue(BarcodeType.Code39ExtendedBarcode, count);
                        count++;
                        break;
                    case 16777216:
                        types.SetValue(BarcodeType.Code93ExtendedBarcode, count);
                        count++;
                        break;
                    case 33554432:
                        types.SetValue(BarcodeType.QRCodeBarcode, count);
                        count++;
                        break;
                    case 67108864:
                        types.SetValue(BarcodeType.IntelligentMailBarcode, count);
                        count++;
                        break;
                    case 134217728:
                        types.SetValue(BarcodeType.RoyalPost4StateBarcode, count);
                        count++;
                        break;
                    case 268435456:
                        types.SetValue(BarcodeType.AustralianPost4StateBarcode, count);
                        count++;
                        break;
                    case 536870912:
                        types.SetValue(BarcodeType.AztecBarcode, count);
                        count++;
                        break;
                    case 1073741824:
                        types.SetValue(BarcodeType.GS1DataBarBarcode, count);
                        count++;
                        break;
                    case 2147483648:
                        types.SetValue(BarcodeType.UPU4StateBarcode, count);
                        count++;
                        break;
                    case 4294967296:
                        types.SetValue(BarcodeType.MicroPDF417Barcode, count);
                        count++;
                        break;
                    case 8589934592:
                        types.SetValue(BarcodeType.PlanetBarcode, count);
                        count++;
                        break;
                    case 17179869184:
                        types.SetValue(BarcodeType.MicroQRBarcode, count);
                        count++;
                        break;
                    }
                }

                // An empty or unrecognised mask comes back as a single UnknownBarcode rather than
                // an empty array. Example: mask 33554688 yields [Code39Barcode, QRCodeBarcode],
                // and mask 0 yields [UnknownBarcode].
                if (count == 0) {
                    types.SetValue(BarcodeType.UnknownBarcode, 0);
                    count = 1;
                }
                BarcodeType[] values = new BarcodeType[count];
                // Only the filled prefix is copied, so the returned array's length equals the
                // number of decoded types.
                Array.Copy(types, 0, values, 0, count);

                return values;
            }
        }
        /*!
             \brief  This property is obsolete, always on.
             */
        [Obsolete("This property is obsolete. It is always on.")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool CPUOptimizationEnabled
        {
            // Assignments are discarded and the getter returns true; nothing reaches the worker in
            // either direction.
            set
            {
            }
            get
            {
                return true;
            }
        }

        /*!
          \brief  Sets or retrieves the Australian Post custom decode mode.
          use AustralianPostCustomDecodeType to set these values.
        */
        public AustralianPostCustomDecodeType AustralianPostCustomDecodeMode
        {
            set
            {
                int result = 0;

                // The enum's numeric value is what the worker receives.
                result = WorkerImports.WorkerSetAustralianPostCustomDecodeMode(BarcodeId, Convert.ToInt32(value));
                if (result != (int)BarcodeStatus.Status_OK)
                {
                    ErrorHandler.HandleBarcodeError(result, IntPtr.Zero);
                }

            }
            get
            {
                int result = 0;
                int australianPostCustomDecodeMode = 0;

                result = WorkerImports.WorkerGetAustralianPostCustomDecodeMode(BarcodeId, out australianPostCustomDecodeMode);
                if (result != (int)BarcodeStatus.Status_OK)
                {
                    ErrorHandler.HandleBarcodeError(result, IntPtr.Zero);
                }
                // The returned int is cast without checking that it names an
                // AustralianPostCustomDecodeType member.
                return (AustralianPostCustomDecodeType)australianPostCustomDecodeMode;
            }
        }

        /*!
          \brief  Sets or retrieves whether to use the variable length decoding for Royal Mail.
        */
        public bool RoyalMailVariableLengthDecoding
        {
            set
            {
                int result = 0;

                // The flag is sent as 1 or 0, and the getter reads any nonzero value back as true.
                result = WorkerImports.WorkerSetRoyalMailVariableLengthDecoding(BarcodeId, Convert.ToInt32(value));
                if (result != (int)BarcodeStatus.Status_OK)
                {
                    ErrorHandler.HandleBarcodeError(result, IntPtr.Zero);
                }
            }
            get
            {
                int result = 0;
                int royalMailVariableLength = 0;

                result = WorkerImports.WorkerGetRoyalMailVariableLengthDecoding(BarcodeId, out royalMailVariableLength);
                if (result != (int)BarcodeStatus.Status_OK)
                {
                    ErrorHandler.HandleBarcodeError(result, IntPtr.Zero);
                }
                // Any nonzero value from the worker reads as true.
                return Convert.ToBoolean(royalMailVariableLength);
            }
        }

        /*!
          \brief  Sets or retrieves the trace distance.
        */
        public int ScanDistance
        {
            set
            {
                int result = 0;

                // The property name differs from the worker calls: the value is stored and read
                // through the worker's trace-distance setting.
                result = WorkerImports.WorkerSetTraceDistance(BarcodeId, value);
                if (result != (int)BarcodeStatus.Status_OK)
                {
                    ErrorHandler.HandleBarcodeError(result, IntPtr.Zero);
                }
            }
            get
            {
                int result = 0;
                int traceDistance = 0;

                result = WorkerImports.WorkerGetTraceDistance(BarcodeId, out traceDistance);
                if (result != (int)BarcodeStatus.Status_OK)
                {
                    ErrorHandler.HandleBarcodeError(result, IntPtr.Zero);
                }
                return traceDistance;
            }
        }

        /*!
          \brief  Sets or retrieves whether grayscale processing is used.
        */
        public bool GrayscaleProcessing
        {
            set
            {
                int result = 0;
                // The flag is sent as 1 or 0, and the getter reads any nonzero value back as true.
                result = WorkerImports.WorkerSetGrayscaleProcessing(BarcodeId, Convert.ToInt32(value));
                if (result != (int)BarcodeStatus.Status_OK)
                {
                    ErrorHandler.HandleBarcodeError(result, IntPtr.Zero);
                }

            }
            get
            {
                int result = 0;
                int grayscaleProcessing = 0;

                result = WorkerImports.WorkerGetGrayscaleProcessing(BarcodeId, out grayscaleProcessing);
                if (result != (int)BarcodeStatus.Status_OK)
                {
                    ErrorHandler.HandleBarcodeError(result, IntPtr.Zero);
                }
                return Convert.ToBoolean(grayscaleProcessing);
            }
        }

        /*!
          \brief  Sets or retrieves a flag whether an additional reading pass is made.
        */
        public bool AdditionalReadingPass
        {
            set
            {
                int result = 0;
                // The flag is sent as 1 or 0, and the getter reads any nonzero value back as true.
                result = WorkerImports.WorkerSetAdditionalReadingPass(BarcodeId, Convert.ToInt32(value));
                if (result != (int)BarcodeStatus.Status_OK)
                {
                    ErrorHandler.HandleBarcodeError(result, IntPtr.Zero);
                }

            }
            get
            {
                int result = 0;
                int additionalReadingPass = 0;

                result = WorkerImports.WorkerGetAdditionalReadingPass(BarcodeId, out additionalReadingPass);
                if (result != (int)BarcodeStatus.Status_OK)
                {
                    ErrorHandler.HandleBarcodeError(result, IntPtr.Zero);
                }
                return Convert.ToBoolean(additionalReadingPass);
            }
        }

        /*!
          \brief  Set or retrieves only Code 39 barcode types containing the start and stop characters.
        */
        public bool Code39StartStopPatternsAreMandatory
        {
            set
            {
                int result = 0;

                // The flag is sent as 1 or 0; errors are reported with IntPtr.Zero like the other
                // accessors.
                result = WorkerImports.WorkerSetCode39StartStopPatternsAreMandatory(BarcodeId, Convert.ToInt32(value));
                if (result != (int)BarcodeStatus.Status_OK)
                {
                    ErrorHandler.HandleBarcodeError(result, IntPtr.Zero);
                }
            }
            get
            {
                int result = 0;
                int code39 = 0;

                result = WorkerImports.WorkerGetCode39StartStopPatternsAreMandatory(BarcodeId, out code39);
                if (result != (int)BarcodeStatus.Status_OK)
                {
                    ErrorHandler.HandleBarcodeError(result, IntPtr.Zero);
                }
                // Any nonzero value from the worker reads as true.
                return Convert.ToBoolean(code39);
            }
        }

    }//End Class

}//End NameSpace
