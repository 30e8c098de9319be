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
        private Rectangle area;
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
        private char[] barcodeData;
        private byte[] barcodeDataAsByte;
        private string barcodeName;
        private BarcodeType barcodeType;
        private ModeTransition[] modeTransitions;
        private ResultInfo2D info2D;

        #region Properties
        /*!
         \brief The area of the barcode in the image.
        */         
        public Rectangle Area
        {
            get { return area; }
            
        }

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
             int err = 0;
 
             {   // Minimize scope of variables used repeatedly throughout
                 // this function in internal structures.
                 //
                 // General barcode attributes used in all barcode types
                 int tempx = 0;
                 int tempy = 0;
                 int tempw = 0;
                 int temph = 0;
 
                 err = Drarivan.BarcodeXpressSdk.WorkerImports.WorkerGetResultArea.Invoke(BarcodeId, index, out tempx, out tempy, out tempw, out temph);
                 if (err != 0)
                 {
                     ErrorHandler.HandleBarcodeError(err, 0);
                 }
                 area = new Rectangle(tempx, tempy, tempw, temph);
 
                 {
                     int p1x = 0;
                     int p1y = 0;
                     err = Drarivan.BarcodeXpressSdk.WorkerImports.WorkerGetResultPoint1.Invoke(BarcodeId, index, out p1x, out p1y);
                     if (err != 0)
                     {
                         ErrorHandler.HandleBarcodeError(err, 0);
                     }
                     p1 = new Point(p1x, p1y);
                 }
 
                 {
                     int p2x = 0;
                     int p2y = 0;
                     err = Drarivan.BarcodeXpressSdk.WorkerImports.WorkerGetResultPoint2.Invoke(BarcodeId, index, out p2x, out p2y);
                     if (err != 0)
                     {
                         ErrorHandler.HandleBarcodeError(err, 0);
                     }
                     p2 = new Point(p2x, p2y);
                 }
 
                 {
                     int p3x = 0;
                     int p3y = 0;
                     err = Drarivan.BarcodeXpressSdk.WorkerImports.WorkerGetResultPoint3.Invoke(BarcodeId, index, out p3x, out p3y);
                     if (err != 0)
                     {
                         ErrorHandler.HandleBarcodeError(err, 0);
                     }
                     p3 = new Point(p3x, p3y);
                 }
 
                 {
                     int p4x = 0;
                     int p4y = 0;
                     err = Drarivan.BarcodeXpressSdk.WorkerImports.WorkerGetResultPoint4.Invoke(BarcodeId, index, out p4x, out p4y);
                     if (err != 0)
                     {
                         ErrorHandler.HandleBarcodeError(err, 0);
                     }
                     p4 = new Point(p4x, p4y);
                 }
 
                 err = Drarivan.BarcodeXpressSdk.WorkerImports.WorkerGetResultSkew.Invoke(BarcodeId, index, out skew);
                 if (err != 0)
                 {
                     ErrorHandler.HandleBarcodeError(err, 0);
                 }
 
 
                 err = Drarivan.BarcodeXpressSdk.WorkerImports.WorkerGetResultConfidence.Invoke(BarcodeId, index, out confidence);
                 if (err != 0)
                 {
                     ErrorHandler.HandleBarcodeError(err, 0);
                 }
 
                 int csum = 0;
                 err = Drarivan.BarcodeXpressSdk.WorkerImports.WorkerGetResultValidCheckSum.Invoke(BarcodeId, index, out csum);
                 if (err != 0)
                 {
                     ErrorHandler.HandleBarcodeError(err, 0);
                 }
                 validCheckSum = (csum != 0);
 
                 err = Drarivan.BarcodeXpressSdk.WorkerImports.WorkerGetResultNumberCheckSumChars.Invoke(BarcodeId, index, out numberCheckSumChars);
                 if (err != 0)
                 {
                     ErrorHandler.HandleBarcodeError(err, 0);
                 }
 
                 err = Drarivan.BarcodeXpressSdk.WorkerImports.WorkerGetResultLength.Invoke(BarcodeId, index, out length);
                 if (err != 0)
                 {
                     ErrorHandler.HandleBarcodeError(err, 0);
                 }
 
                 //    Readable value (string)
                 IntPtr unmgd_value;
                 err = Drarivan.BarcodeXpressSdk.WorkerImports.WorkerGetResultValue.Invoke(BarcodeId, index, out unmgd_value);
                 if (err != 0)
                 {
                     ErrorHandler.HandleBarcodeError(err, 0);
                 }
                 barcodeValue = Marshal.PtrToStringAnsi(unmgd_value);
 
                 barcodeData = new char[length];
                 for (int i = 0; i < length; i++)
                 {
                     char curchardata;
                     err = Drarivan.BarcodeXpressSdk.WorkerImports.WorkerGetResultData.Invoke(BarcodeId, index, i, out curchardata);
                     barcodeData.SetValue(curchardata, i);
                 }
                 if (err != 0)
                 {
                     ErrorHandler.HandleBarcodeError(err, 0);
                 }
 
                 barcodeDataAsByte = new byte[length];
                 for (int i = 0; i < length; i++)
                 {
                     byte curbytedata;
                     err = Drarivan.BarcodeXpressSdk.WorkerImports.WorkerGetResultDataAsByte.Invoke(BarcodeId, index, i, out curbytedata);
                     if (err == 0)
                     {
                         barcodeDataAsByte.SetValue(curbytedata, i);
                     }
                     else
                     {
                         ErrorHandler.HandleBarcodeError(err, 0);
                     }
                 }
 
                 //    Symbology name
                 IntPtr unmgd_name;
                 err = Drarivan.BarcodeXpressSdk.WorkerImports.WorkerGetResultName.Invoke(BarcodeId, index, out unmgd_name);
                 if (err != 0)
                 {
                     ErrorHandler.HandleBarcodeError(err, 0);
                 }
                 barcodeName = Marshal.PtrToStringAnsi(unmgd_name);
 
                 //    Integer type value, mapped to a BarcodeType
                 Int64 type = 0L;
                 err = Drarivan.BarcodeXpressSdk.WorkerImports.WorkerGetResultType.Invoke(BarcodeId, index, out type);
                 if (err != 0)
                 {
                     ErrorHandler.HandleBarcodeError(err, 0);
                 }
                 switch (type)
                 {
                     case (Int64)(2147483648U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.UPU4StateBarcode;
                         break;
                     case (Int64)(4294967296U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.MicroPDF417Barcode;
                         break;
                     case (Int64)(8589934592U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.PlanetBarcode;
                         break;
                     case (Int64)(17179869184U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.MicroQRBarcode;
                         break;
                     case (Int64)(1073741824U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.GS1DataBarBarcode;
                         break;
                     case (Int64)(536870912U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.AztecBarcode;
                         break;
                     case (Int64)(134217728U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.RoyalPost4StateBarcode;
                         break;
                     case (Int64)(268435456U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.AustralianPost4StateBarcode;
                         break;
                     case (Int64)(4194304U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.DataMatrixBarcode;
                         break;
                     case (Int64)(262144U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.EAN128Barcode;
                         break;
                     case (Int64)(131072U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.Add2Barcode;
                         break;
                     case (Int64)(65536U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.Add5Barcode;
                         break;
                     case (Int64)(32768U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.UPCEBarcode;
                         break;
                     case (Int64)(16384U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.UPCABarcode;
                         break;
                     case (Int64)(8192U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.EAN8Barcode;
                         break;
                     case (Int64)(4096U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.EAN13Barcode;
                         break;
                     case (Int64)(2048U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.Code128Barcode;
                         break;
                     case (Int64)(1024U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.Code93Barcode;
                         break;
                     case (Int64)(512U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.CodabarBarcode;
                         break;
                     case (Int64)(256U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.Code39Barcode;
                         break;
                     case (Int64)(128U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.Code32Barcode;
                         break;
                     case (Int64)(64U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.Matrix2of5Barcode;
                         break;
                     case (Int64)(32U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.BCDMatrixBarcode;
                         break;
                     case (Int64)(16U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.Invert2of5Barcode;
                         break;
                     case (Int64)(8U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.DataLogic2of5Barcode;
                         break;
                     case (Int64)(4U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.IATA2of5Barcode;
                         break;
                     case (Int64)(2U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.Interleaved2of5Barcode;
                         break;
                     case (Int64)(1U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.Industry2of5Barcode;
                         break;
                     case (Int64)(0U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.UnknownBarcode;
                         break;
                     case (Int64)(67108864U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.IntelligentMailBarcode;
                         break;
                     case (Int64)(33554432U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.QRCodeBarcode;
                         break;
                     case (Int64)(524288U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.PatchCodeBarcode;
                         break;
                     case (Int64)(1048576U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.PostNetBarcode;
                         break;
                     case (Int64)(2097152U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.PDF417Barcode;
                         break;
                     case (Int64)(16777216U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.Code93ExtendedBarcode;
                         break;
                     case (Int64)(8388608U): barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.Code39ExtendedBarcode;
                         break;
                     default: barcodeType = Drarivan.BarcodeXpressSdk.BarcodeType.UnknownBarcode;
                         break;
                 }
 
 
                 int tempLength = 0;
                 // Should return the number of elements in modetransition
                 err = Drarivan.BarcodeXpressSdk.WorkerImports.WorkerGetResultModeTransitionLength.Invoke(BarcodeId, index, out tempLength);
                 if (err != 0)
                 {
                     ErrorHandler.HandleBarcodeError(err, 0);
                 }
                 List<ModeTransition> templist = new List<ModeTransition>();
                 for (int i = 0; i < tempLength; i++)
                 {
                     int modetransitionindex, tempmodetransitiontype;
                     err = Drarivan.BarcodeXpressSdk.WorkerImports.WorkerGetResultModeTransition.Invoke(BarcodeId, index, i, out modetransitionindex, out tempmodetransitiontype);
                     if (err != 0)
                     {
                         ErrorHandler.HandleBarcodeError(err, 0);
                     }
                     ModeTransition temp = new ModeTransition();
                     temp.Index = modetransitionindex;
                     temp.ModeType = (ModeTransitionType)tempmodetransitiontype;
                     templist.Add(temp);
                 }
                 modeTransitions = templist.ToArray();
             }    // General barcode attributes
 
             info2D = new ResultInfo2D();
             BarcodeStatus tempstatus = info2D.FillResult(BarcodeId, index);
             if (tempstatus != BarcodeStatus.Status_OK)
             {
                 return tempstatus;
             }
 
             return BarcodeStatus.Status_OK;
         }
         #endregion
     }
}
