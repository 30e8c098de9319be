/*
 * Declares the public enumerations of the barcode library: result status, the barcode symbologies,
 * evaluation behaviour, ink colour, scan orientation, Australian Post custom decode tables and QR
 * mode transitions.
 */
namespace Drarivan.BarcodeXpressSdk
{
    public enum BarcodeStatus
    {
        /// <summary>
        /// Status_OK is the only named status, so any other number cast to this type has no name.
        /// </summary>
        Status_OK = 0
    }

    public enum BarcodeType
    {
        /// <summary>
        /// These members have no explicit values, so they count up from 0 in declaration order
        /// (UnknownBarcode is 0, Code39Barcode 9, MicroQRBarcode 35), and inserting or reordering a
        /// member renumbers every member after it.
        /// </summary>
        UnknownBarcode,
        Industry2of5Barcode,
        Interleaved2of5Barcode,
        IATA2of5Barcode,
        DataLogic2of5Barcode,
        Invert2of5Barcode,
        BCDMatrixBarcode,
        Matrix2of5Barcode,
        Code32Barcode,
        Code39Barcode,
        CodabarBarcode,
        Code93Barcode,
        Code128Barcode,
        EAN13Barcode,
        EAN8Barcode,
        UPCABarcode,
        UPCEBarcode,
        Add5Barcode,
        Add2Barcode,
        EAN128Barcode,
        PatchCodeBarcode,
        PostNetBarcode,
        PDF417Barcode,
        DataMatrixBarcode,
        Code39ExtendedBarcode,
        Code93ExtendedBarcode,
        QRCodeBarcode,
        IntelligentMailBarcode,
        RoyalPost4StateBarcode,
        AustralianPost4StateBarcode,
        AztecBarcode,
        GS1DataBarBarcode,
        UPU4StateBarcode,
        MicroPDF417Barcode,
        PlanetBarcode,
        MicroQRBarcode
    }

    public enum EvaluationMode
    {
        TrialDialog = 0,
        Timeout = 1,
        Watermark = 2
    }

    public enum InkColorInfo
    {
        Black = 0,
        White = 1
    }

    public enum OrientationInfo
    {
        HorizontalVertical = 0,
        Horizontal = 1,
        Vertical = 2
    }

    public enum AustralianPostCustomDecodeType
    {
        None = 0,
        NTable = 1,
        CTable = 2
    }

    public enum ModeTransitionType
    {
        Numeric = 0,
        Alphanumeric = 1,
        Byte = 2,
        Kanji = 3
    }
}
