/*
 * Holds one decoded barcode read from a native worker and copies its attributes into managed
 * values. FillResult is internal, so it is called from within the assembly, and it takes a worker
 * handle and a result index. It queries the WorkerImports functions one attribute at a time,
 * converts each answer to a managed type (Rectangle, Point, string, array, enum) and stores it in
 * a private field. The public properties only return those fields. Length must be read before the
 * character and byte arrays are built, because it sizes them, and the 2D details are filled last
 * through ResultInfo2D, whose status becomes the method's return value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Drawing;
using System.ComponentModel;

namespace Drarivan.BarcodeXpressSdk
{
    /*!
     \brief Represents a barcode result
    */
    public class Result
    {
        /// <summary>
        /// Every field below is written only by FillResult and read back unchanged by a get-only
        /// property, so a Result never filled reports defaults: an empty Rectangle, zero points and
        /// numbers, and null strings and arrays.
        /// </summary>
        private Rectangle area;
        /// <summary>
        /// The four points come from four separate native queries and are kept in the same
        /// numbering the worker uses.
        /// </summary>
        private Point p1;
        private Point p2;
        private Point p3;
        private Point p4;
        private int skew;
        private int confidence;
        private bool validCheckSum;
        private int numberCheckSumChars;
        private int length;
        private string barcodeValue;
        /// <summary>
        /// barcodeData and barcodeDataAsByte each hold exactly length entries, one per index from 0
        /// to length - 1, fetched from the worker one element at a time.
        /// </summary>
        private char[] barcodeData;
        private byte[] barcodeDataAsByte;
        private string barcodeName;
        private BarcodeType barcodeType;
        /// <summary>
        /// Built from a List and then converted to an array, so it is empty rather than null when
        /// the worker reports zero transitions.
        /// </summary>
        private ModeTransition[] modeTransitions;
        /// <summary>
        /// Created fresh on each FillResult call and filled by its own FillResult with the same
        /// handle and index.
        /// </summary>
        private ResultInfo2D info2D;

        #region Properties
        /*!
         \brief The area of the barcode in the image.
        */         
        public Rectangle Area
        {
            get { return area; }
            
        }

        /// <summary>
        /// Point is a struct, so this returns a copy, and changes a caller makes to it do not touch
        /// this result.
        /// </summary>
        public Point Point1
        {
            get { return p1; }
            
        }
        
        public Point Point2
        {
            get { return p2; }
            
        }
        
        public Point Point3
        {
             get { return p3; }
             
         }
         
         public Point Point4
         {
             get { return p4; }
             
         }
         
         public int Skew
         {
             get { return skew; }
             
         }
         
         public int Confidence
         {
             get { return confidence; }
             
         }
         
         public bool ValidCheckSum
         {
             get { return validCheckSum; }
             
         }
         
         public int NumberCheckSumChars
         {
             get { return numberCheckSumChars; }
             
         }
         
         public int Length
         {
             get { return length; }
             
         }
         
         public string BarcodeValue
         {
             get { return barcodeValue; }
             
         }
         
         /// <summary>
         /// Returns the stored array itself rather than a copy, so a caller that writes into it
         /// changes what later reads of this property see.
         /// </summary>
         public char[] BarcodeData
         {
             get { return barcodeData; }
             
         }
         
         public byte[] BarcodeDataAsByte
         {
             get { return barcodeDataAsByte; }
             
         }
         
         public string BarcodeName
         {
             get { return barcodeName; }
             
         }
         
         /// <summary>
         /// Holds the enum mapped from the worker's Int64 type code in FillResult, with
         /// UnknownBarcode for code 0 and for any code the switch does not list.
         /// </summary>
         public BarcodeType BarcodeType
         {
             get { return barcodeType; }
             
         }
         
         public ModeTransition[] ModeTransitions
         {
             get { return modeTransitions; }
             
         }
         
         public ResultInfo2D Info2D
         {
             get { return info2D; }
             
         }
         
         #endregion
 
         #region Filling results
 
         /*!
         \brief Assembles Result object from retrieved information.
         */
         [EditorBrowsable(EditorBrowsableState.Never)]
         internal BarcodeStatus FillResult(IntPtr BarcodeId, int index)
         {
             // Holds the status of the most recent native call, and each call overwrites it.
             int err = 0;
 
             {   // Minimize scope of variables used repeatedly throughout
                 // this function in internal structures.
                 //
                 // General barcode attributes used in all barcode types
                 int tempx = 0;
                 int tempy = 0;
                 int tempw = 0;
                 int temph = 0;
 
                 // The four out values become a Rectangle as x, y, width and height, in the order
                 // the worker returns them.
                 err = WorkerImports.WorkerGetResultArea(BarcodeId, index, out tempx, out tempy, out tempw, out temph);
                 if (err != 0)
                 {
                     // Every error in this method is reported with IntPtr.Zero as the second
                     // argument, not with BarcodeId.
                     ErrorHandler.HandleBarcodeError(err, IntPtr.Zero);
                 }
                 area = new Rectangle(tempx, tempy, tempw, temph);
 
                 {
                     // Each point gets its own inner block, so its two coordinate variables cannot
                     // be mixed up with the next point's.
                     int p1x = 0;
                     int p1y = 0;
                     err = WorkerImports.WorkerGetResultPoint1(BarcodeId, index, out p1x, out p1y);
                     if (err != 0)
                     {
                         ErrorHandler.HandleBarcodeError(err, IntPtr.Zero);
                     }
                     p1 = new Point(p1x, p1y);
                 }
 
                 {
                     int p2x = 0;
                     int p2y = 0;
                     err = WorkerImports.WorkerGetResultPoint2(BarcodeId, index, out p2x, out p2y);
                     if (err != 0)
                     {
                         ErrorHandler.HandleBarcodeError(err, IntPtr.Zero);
                     }
                     p2 = new Point(p2x, p2y);
                 }
 
                 {
                     int p3x = 0;
                     int p3y = 0;
                     err = WorkerImports.WorkerGetResultPoint3(BarcodeId, index, out p3x, out p3y);
                     if (err != 0)
                     {
                         ErrorHandler.HandleBarcodeError(err, IntPtr.Zero);
                     }
                     p3 = new Point(p3x, p3y);
                 }
 
                 {
                     int p4x = 0;
                     int p4y = 0;
                     err = WorkerImports.WorkerGetResultPoint4(BarcodeId, index, out p4x, out p4y);
                     if (err != 0)
                     {
                         ErrorHandler.HandleBarcodeError(err, IntPtr.Zero);
                     }
                     p4 = new Point(p4x, p4y);
                 }
 
                 // skew and confidence are written straight into the fields through out arguments,
                 // with no conversion.
                 err = WorkerImports.WorkerGetResultSkew(BarcodeId, index, out skew);
                 if (err != 0)
                 {
                     ErrorHandler.HandleBarcodeError(err, IntPtr.Zero);
                 }
 
 
                 err = WorkerImports.WorkerGetResultConfidence(BarcodeId, index, out confidence);
                 if (err != 0)
                 {
                     ErrorHandler.HandleBarcodeError(err, IntPtr.Zero);
                 }
 
                 int csum = 0;
                 // The worker reports the checksum flag as an int: any nonzero value, for example
                 // 1 or -1, becomes true, and only 0 becomes false.
                 err = WorkerImports.WorkerGetResultValidCheckSum(BarcodeId, index, out csum);
                 if (err != 0)
                 {
                     ErrorHandler.HandleBarcodeError(err, IntPtr.Zero);
                 }
                 validCheckSum = (csum != 0);
 
                 err = WorkerImports.WorkerGetResultNumberCheckSumChars(BarcodeId, index, out numberCheckSumChars);
                 if (err != 0)
                 {
                     ErrorHandler.HandleBarcodeError(err, IntPtr.Zero);
                 }
 
                 // length must be read before the data loops below because it sizes both arrays;
                 // with length 0 both arrays are empty and no per-element calls are made.
                 err = WorkerImports.WorkerGetResultLength(BarcodeId, index, out length);
                 if (err != 0)
                 {
                     ErrorHandler.HandleBarcodeError(err, IntPtr.Zero);
                 }
 
                 //    Readable value (string)
                 IntPtr unmgd_value;
                 // The worker returns a pointer to a native ANSI string, and PtrToStringAnsi
                 // copies it into a managed string, yielding null if the pointer is IntPtr.Zero.
                 err = WorkerImports.WorkerGetResultValue(BarcodeId, index, out unmgd_value);
                 if (err != 0)
                 {
                     ErrorHandler.HandleBarcodeError(err, IntPtr.Zero);
                 }
                 barcodeValue = Marshal.PtrToStringAnsi(unmgd_value);
 
                 // Each character is fetched by position i and stored at the same index, so
                 // barcodeData[i] matches the worker's element i.
                 barcodeData = new char[length];
                 for (int i = 0; i < length; i++)
                 {
                     char curchardata;
                     err = WorkerImports.WorkerGetResultData(BarcodeId, index, i, out curchardata);
                     barcodeData.SetValue(curchardata, i);
                 }
                 if (err != 0)
                 {
                     ErrorHandler.HandleBarcodeError(err, IntPtr.Zero);
                 }
 
                 // Walks the same positions as the character loop but fetches raw bytes; an
                 // element whose call fails keeps its default value of 0.
                 barcodeDataAsByte = new byte[length];
                 for (int i = 0; i < length; i++)
                 {
                     byte curbytedata;
                     err = WorkerImports.WorkerGetResultDataAsByte(BarcodeId, index, i, out curbytedata);
                     if (err == 0)
                     {
                         barcodeDataAsByte.SetValue(curbytedata, i);
                     }
                     else
                     {
                         ErrorHandler.HandleBarcodeError(err, IntPtr.Zero);
                     }
                 }
 
                 //    Symbology name
                 IntPtr unmgd_name;
                 // The symbology name is read the same way as the value, as a native ANSI string
                 // copied into managed memory.
                 err = WorkerImports.WorkerGetResultName(BarcodeId, index, out unmgd_name);
                 if (err != 0)
                 {
                     ErrorHandler.HandleBarcodeError(err, IntPtr.Zero);
                 }
                 barcodeName = Marshal.PtrToStringAnsi(unmgd_name);
 
                 //    Integer type value, mapped to a BarcodeType
                 Int64 type = 0L;
                 // The type code is an Int64 because several listed codes go past int range; for
                 // example, 17179869184 is 2 to the 34th. Each listed case is 0 or a single power
                 // of two.
                 err = WorkerImports.WorkerGetResultType(BarcodeId, index, out type);
                 if (err != 0)
                 {
                     ErrorHandler.HandleBarcodeError(err, IntPtr.Zero);
                 }
                 // Only an exact match picks a type, so a code with two bits set, such as 3 (1 +
                 // 2), matches no case and falls to default, giving UnknownBarcode just as 0 does.
                 switch (type)
                 {
                     case 2147483648: barcodeType = BarcodeType.UPU4StateBarcode;
                         break;
                     case 4294967296: barcodeType = BarcodeType.MicroPDF417Barcode;
                         break;
                     case 8589934592: barcodeType = BarcodeType.PlanetBarcode;
                         break;
                     case 17179869184: barcodeType = BarcodeType.MicroQRBarcode;
                         break;
                     case 1073741824: barcodeType = BarcodeType.GS1DataBarBarcode;
                         break;
                     case 536870912: barcodeType = BarcodeType.AztecBarcode;
                         break;
                     case 134217728: barcodeType = BarcodeType.RoyalPost4StateBarcode;
                         break;
                     case 268435456: barcodeType = BarcodeType.AustralianPost4StateBarcode;
                         break;
                     case 4194304: barcodeType = BarcodeType.DataMatrixBarcode;
                         break;
                     case 262144: barcodeType = BarcodeType.EAN128Barcode;
                         break;
                     case 131072: barcodeType = BarcodeType.Add2Barcode;
                         break;
                     case 65536: barcodeType = BarcodeType.Add5Barcode;
                         break;
                     case 32768: barcodeType = BarcodeType.UPCEBarcode;
                         break;
                     case 16384: barcodeType = BarcodeType.UPCABarcode;
                         break;
                     case 8192: barcodeType = BarcodeType.EAN8Barcode;
                         break;
                     case 4096: barcodeType = BarcodeType.EAN13Barcode;
                         break;
                     case 2048: barcodeType = BarcodeType.Code128Barcode;
                         break;
                     case 1024: barcodeType = BarcodeType.Code93Barcode;
                         break;
                     case 512: barcodeType = BarcodeType.CodabarBarcode;
                         break;
                     case 256: barcodeType = BarcodeType.Code39Barcode;
                         break;
                     case 128: barcodeType = BarcodeType.Code32Barcode;
                         break;
                     case 64: barcodeType = BarcodeType.Matrix2of5Barcode;
                         break;
                     case 32: barcodeType = BarcodeType.BCDMatrixBarcode;
                         break;
                     case 16: barcodeType = BarcodeType.Invert2of5Barcode;
                         break;
                     case 8: barcodeType = BarcodeType.DataLogic2of5Barcode;
                         break;
                     case 4: barcodeType = BarcodeType.IATA2of5Barcode;
                         break;
                     case 2: barcodeType = BarcodeType.Interleaved2of5Barcode;
                         break;
                     case 1: barcodeType = BarcodeType.Industry2of5Barcode;
                         break;
                     case 0: barcodeType = BarcodeType.UnknownBarcode;
                         break;
                     case 67108864: barcodeType = BarcodeType.IntelligentMailBarcode;
                         break;
                     case 33554432: barcodeType = BarcodeType.QRCodeBarcode;
                         break;
                     case 524288: barcodeType = BarcodeType.PatchCodeBarcode;
                         break;
                     case 1048576: barcodeType = BarcodeType.PostNetBarcode;
                         break;
                     case 2097152: barcodeType = BarcodeType.PDF417Barcode;
                         break;
                     case 16777216: barcodeType = BarcodeType.Code93ExtendedBarcode;
                         break;
                     case 8388608: barcodeType = BarcodeType.Code39ExtendedBarcode;
                         break;
                     default: barcodeType = BarcodeType.UnknownBarcode;
                         break;
                 }
 
 
                 // tempLength sets how many mode transitions are fetched; zero or a negative value
                 // skips the loop and leaves an empty array.
                 int tempLength = 0;
                 // Should return the number of elements in modetransition
                 err = WorkerImports.WorkerGetResultModeTransitionLength(BarcodeId, index, out tempLength);
                 if (err != 0)
                 {
                     ErrorHandler.HandleBarcodeError(err, IntPtr.Zero);
                 }
                 List<ModeTransition> templist = new List<ModeTransition>();
                 for (int i = 0; i < tempLength; i++)
                 {
                     int modetransitionindex, tempmodetransitiontype;
                     // Each transition comes back as an index and an int mode code, and the cast
                     // to ModeTransitionType keeps any int, even one the enum does not name,
                     // because C# enum casts are not checked.
                     err = WorkerImports.WorkerGetResultModeTransition(BarcodeId, index, i, out modetransitionindex, out tempmodetransitiontype);
                     if (err != 0)
                     {
                         ErrorHandler.HandleBarcodeError(err, IntPtr.Zero);
                     }
                     ModeTransition temp = new ModeTransition();
                     temp.Index = modetransitionindex;
                     temp.ModeType = (ModeTransitionType)tempmodetransitiontype;
                     templist.Add(temp);
                 }
                 modeTransitions = templist.ToArray();
             }    // General barcode attributes
 
             // The 2D details are filled after all the general attributes, so if ResultInfo2D
             // reports a failure, the fields above are already set and stay on this object.
             info2D = new ResultInfo2D();
             BarcodeStatus tempstatus = info2D.FillResult(BarcodeId, index);
             // A non-OK status from the 2D step is returned to the caller unchanged; the 2D step
             // is the only way this method returns anything other than Status_OK.
             if (tempstatus != BarcodeStatus.Status_OK)
             {
                 return tempstatus;
             }
 
             return BarcodeStatus.Status_OK;
         }
         #endregion
     }
}
