/*
 * Defines the exceptions raised for native barcode engine failures, and the mapping from numeric
 * result codes to those exceptions. Callers of the native worker functions pass any non-zero
 * result to ErrorHandler.HandleBarcodeError, which always throws. A code with a case of its own
 * becomes a specific sealed subclass of BarcodeException carrying that code and a fixed message,
 * and any other code becomes a plain BarcodeException. Every subclass forwards its constructors to
 * BarcodeException, so catching BarcodeException catches all of them, and Number reports the code
 * that was handed to the handler.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
namespace Drarivan.BarcodeXpressSdk
{
    /// <summary>
    /// Base of every exception in this file. The code given to the int constructors is kept, so
    /// handlers can branch on Number instead of parsing the message text.
    /// </summary>
    [Serializable]
    public class BarcodeException : Exception
    {
        /// <summary>
        /// Stays 0 when a constructor without errorNumber is used. HandleBarcodeError always calls
        /// the int overloads, so the exceptions it throws carry the code it was given.
        /// </summary>
        private int localErrorNumber;
        public BarcodeException() : base() { }
        /// <summary>
        /// Passes no message to the base, so Message falls back to the default text of Exception
        /// while Number still holds the code.
        /// </summary>
        public BarcodeException(int errorNumber) : base() { localErrorNumber = errorNumber; }
        public BarcodeException(string message) : base(message) { }
        public BarcodeException(int errorNumber, string message) : base(message) { localErrorNumber = errorNumber; }
        public BarcodeException(string message, System.Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Restores only the state that the base Exception serializes. This class adds nothing to
        /// the SerializationInfo, so localErrorNumber starts at 0 in a deserialized copy.
        /// </summary>
        protected BarcodeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        /// <summary>
        /// Read-only. The code can only be set through a constructor, so it cannot change after the
        /// exception is thrown.
        /// </summary>
        public int Number { get { return localErrorNumber; } }
    }
    /// <summary>
    /// Thrown for code 9000. Inside this namespace the simple name OutOfMemoryException binds to
    /// this class, not to System.OutOfMemoryException, because types in the enclosing namespace are
    /// found before those imported by using System. The runtime's own out-of-memory exception is
    /// not a BarcodeException and is not caught by a BarcodeException handler.
    /// </summary>
    [Serializable]
    public sealed class OutOfMemoryException : BarcodeException
    {
        public OutOfMemoryException() : base() { }
        public OutOfMemoryException(int errorNumber) : base(errorNumber) { }
        public OutOfMemoryException(string message) : base(message) { }
        public OutOfMemoryException(int errorNumber, string message) : base(errorNumber, message) { }
        public OutOfMemoryException(string message, System.Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Private is enough here because the class is sealed and the serializer reaches the
        /// constructor through reflection. The same holds for each sealed class below.
        /// </summary>
        private OutOfMemoryException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Thrown for code 9001, with the fixed message "Invalid Parameter".
    /// </summary>
    [Serializable]
    public sealed class InvalidParameterException : BarcodeException
    {
        public InvalidParameterException() : base() { }
        public InvalidParameterException(int errorNumber) : base(errorNumber) { }
        public InvalidParameterException(string message) : base(message) { }
        public InvalidParameterException(int errorNumber, string message) : base(errorNumber, message) { }
        public InvalidParameterException(string message, System.Exception innerException) : base(message, innerException) { }
        private InvalidParameterException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Thrown for code 9002, kept separate from 9001 so a value outside its allowed range can be
    /// told apart from an invalid one.
    /// </summary>
    [Serializable]
    public sealed class ParameterOutOfRangeException : BarcodeException
    {
        public ParameterOutOfRangeException() : base() { }
        public ParameterOutOfRangeException(int errorNumber) : base(errorNumber) { }
        public ParameterOutOfRangeException(string message) : base(message) { }
        public ParameterOutOfRangeException(int errorNumber, string message) : base(errorNumber, message) { }
        public ParameterOutOfRangeException(string message, System.Exception innerException) : base(message, innerException) { }
        private ParameterOutOfRangeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Thrown for code 9003, when the native engine rejects the bitmap it was given.
    /// </summary>
    [Serializable]
    public sealed class InvalidBitmapException : BarcodeException
    {
        public InvalidBitmapException() : base() { }
        public InvalidBitmapException(int errorNumber) : base(errorNumber) { }
        public InvalidBitmapException(string message) : base(message) { }
        public InvalidBitmapException(int errorNumber, string message) : base(errorNumber, message) { }
        public InvalidBitmapException(string message, System.Exception innerException) : base(message, innerException) { }
        private InvalidBitmapException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Thrown for code 9004, when the native engine cannot read the bitmap.
    /// </summary>
    [Serializable]
    public sealed class UnableReadBitmapException : BarcodeException
    {
        public UnableReadBitmapException() : base() { }
        public UnableReadBitmapException(int errorNumber) : base(errorNumber) { }
        public UnableReadBitmapException(string message) : base(message) { }
        public UnableReadBitmapException(int errorNumber, string message) : base(errorNumber, message) { }
        public UnableReadBitmapException(string message, System.Exception innerException) : base(message, innerException) { }
        private UnableReadBitmapException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Thrown for code 9005, with the message "Unsupported barcode type".
    /// </summary>
    [Serializable]
    public sealed class UnsupportBarcodeTypeException : BarcodeException
    {
        public UnsupportBarcodeTypeException() : base() { }
        public UnsupportBarcodeTypeException(int errorNumber) : base(errorNumber) { }
        public UnsupportBarcodeTypeException(string message) : base(message) { }
        public UnsupportBarcodeTypeException(int errorNumber, string message) : base(errorNumber, message) { }
        public UnsupportBarcodeTypeException(string message, System.Exception innerException) : base(message, innerException) { }
        private UnsupportBarcodeTypeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Thrown for code 9006, with the message "Invalid index".
    /// </summary>
    [Serializable]
    public sealed class InvalidIndexException : BarcodeException
    {
        public InvalidIndexException() : base() { }
        public InvalidIndexException(int errorNumber) : base(errorNumber) { }
        public InvalidIndexException(string message) : base(message) { }
        public InvalidIndexException(int errorNumber, string message) : base(errorNumber, message) { }
        public InvalidIndexException(string message, System.Exception innerException) : base(message, innerException) { }
        private InvalidIndexException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Thrown for code 9007, when the native engine rejects the barcode value that was set.
    /// </summary>
    [Serializable]
    public sealed class InvalidBarcodeValueException : BarcodeException
    {
        public InvalidBarcodeValueException() : base() { }
        public InvalidBarcodeValueException(int errorNumber) : base(errorNumber) { }
        public InvalidBarcodeValueException(string message) : base(message) { }
        public InvalidBarcodeValueException(int errorNumber, string message) : base(errorNumber, message) { }
        public InvalidBarcodeValueException(string message, System.Exception innerException) : base(message, innerException) { }
        private InvalidBarcodeValueException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Thrown for code 9008, with the message "Insufficient barcode width".
    /// </summary>
    [Serializable]
    public sealed class InsufficientWidthException : BarcodeException
    {
        public InsufficientWidthException() : base() { }
        public InsufficientWidthException(int errorNumber) : base(errorNumber) { }
        public InsufficientWidthException(string message) : base(message) { }
        public InsufficientWidthException(int errorNumber, string message) : base(errorNumber, message) { }
        public InsufficientWidthException(string message, System.Exception innerException) : base(message, innerException) { }
        private InsufficientWidthException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Thrown for code 9009, with the message "Insufficient barcode height", the height counterpart
    /// of 9008.
    /// </summary>
    [Serializable]
    public sealed class InsufficientHeightException : BarcodeException
    {
        public InsufficientHeightException() : base() { }
        public InsufficientHeightException(int errorNumber) : base(errorNumber) { }
        public InsufficientHeightException(string message) : base(message) { }
        public InsufficientHeightException(int errorNumber, string message) : base(errorNumber, message) { }
        public InsufficientHeightException(string message, System.Exception innerException) : base(message, innerException) { }
        private InsufficientHeightException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Thrown for code 9010, with the message "Unable to create UPC-E barcode".
    /// </summary>
    [Serializable]
    public sealed class UnableCreateUPCEException : BarcodeException
    {
        public UnableCreateUPCEException() : base() { }
        public UnableCreateUPCEException(int errorNumber) : base(errorNumber) { }
        public UnableCreateUPCEException(string message) : base(message) { }
        public UnableCreateUPCEException(int errorNumber, string message) : base(errorNumber, message) { }
        public UnableCreateUPCEException(string message, System.Exception innerException) : base(message, innerException) { }
        private UnableCreateUPCEException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Thrown for code 9011. It is the only exception whose message can include text fetched from
    /// the native engine, when HandleBarcodeError is given a barcode handle.
    /// </summary>
    [Serializable]
    public sealed class InvalidLicenseException : BarcodeException
    {
        public InvalidLicenseException() : base() { }
        public InvalidLicenseException(int errorNumber) : base(errorNumber) { }
        public InvalidLicenseException(string message) : base(message) { }
        public InvalidLicenseException(int errorNumber, string message) : base(errorNumber, message) { }
        public InvalidLicenseException(string message, System.Exception innerException) : base(message, innerException) { }
        private InvalidLicenseException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Thrown for code 9012, with the message "Timeout Error".
    /// </summary>
    [Serializable]
    public sealed class TimeoutErrorException : BarcodeException
    {
        public TimeoutErrorException() : base() { }
        public TimeoutErrorException(int errorNumber) : base(errorNumber) { }
        public TimeoutErrorException(string message) : base(message) { }
        public TimeoutErrorException(int errorNumber, string message) : base(errorNumber, message) { }
        public TimeoutErrorException(string message, System.Exception innerException) : base(message, innerException) { }
        private TimeoutErrorException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Thrown for code 9013, with the message "Image not available".
    /// </summary>
    [Serializable]
    public sealed class ImageNotAvailableException : BarcodeException
    {
        public ImageNotAvailableException() : base() { }
        public ImageNotAvailableException(int errorNumber) : base(errorNumber) { }
        public ImageNotAvailableException(string message) : base(message) { }
        public ImageNotAvailableException(int errorNumber, string message) : base(errorNumber, message) { }
        public ImageNotAvailableException(string message, System.Exception innerException) : base(message, innerException) { }
        private ImageNotAvailableException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Thrown for code 9014, with the message "Internal Error".
    /// </summary>
    [Serializable]
    public sealed class InternalErrorException : BarcodeException
    {
        public InternalErrorException() : base() { }
        public InternalErrorException(int errorNumber) : base(errorNumber) { }
        public InternalErrorException(string message) : base(message) { }
        public InternalErrorException(int errorNumber, string message) : base(errorNumber, message) { }
        public InternalErrorException(string message, System.Exception innerException) : base(message, innerException) { }
        private InternalErrorException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Thrown for code 9015, when an area lies outside the required range.
    /// </summary>
    [Serializable]
    public sealed class InvalidAreaException : BarcodeException
    {
        public InvalidAreaException() : base() { }
        public InvalidAreaException(int errorNumber) : base(errorNumber) { }
        public InvalidAreaException(string message) : base(message) { }
        public InvalidAreaException(int errorNumber, string message) : base(errorNumber, message) { }
        public InvalidAreaException(string message, System.Exception innerException) : base(message, innerException) { }
        private InvalidAreaException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Thrown for code 9100. It opens the 91xx group of codes that HandleBarcodeError maps to
    /// symbol-encoding problems.
    /// </summary>
    [Serializable]
    public sealed class PDF417EncodingException : BarcodeException
    {
        public PDF417EncodingException() : base() { }
        public PDF417EncodingException(int errorNumber) : base(errorNumber) { }
        public PDF417EncodingException(string message) : base(message) { }
        public PDF417EncodingException(int errorNumber, string message) : base(errorNumber, message) { }
        public PDF417EncodingException(string message, System.Exception innerException) : base(message, innerException) { }
        private PDF417EncodingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Thrown for code 9101, with the message "Invalid row count for the barcode type".
    /// </summary>
    [Serializable]
    public sealed class RowCountException : BarcodeException
    {
        public RowCountException() : base() { }
        public RowCountException(int errorNumber) : base(errorNumber) { }
        public RowCountException(string message) : base(message) { }
        public RowCountException(int errorNumber, string message) : base(errorNumber, message) { }
        public RowCountException(string message, System.Exception innerException) : base(message, innerException) { }
        private RowCountException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Thrown for code 9102, with the message "Invalid column count for the barcode type".
    /// </summary>
    [Serializable]
    public sealed class ColumnCountException : BarcodeException
    {
        public ColumnCountException() : base() { }
        public ColumnCountException(int errorNumber) : base(errorNumber) { }
        public ColumnCountException(string message) : base(message) { }
        public ColumnCountException(int errorNumber, string message) : base(errorNumber, message) { }
        public ColumnCountException(string message, System.Exception innerException) : base(message, innerException) { }
        private ColumnCountException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Thrown for code 9104, when the data does not fit the barcode symbol size.
    /// </summary>
    [Serializable]
    public sealed class LargeDataSizeException : BarcodeException
    {
        public LargeDataSizeException() : base() { }
        public LargeDataSizeException(int errorNumber) : base(errorNumber) { }
        public LargeDataSizeException(string message) : base(message) { }
        public LargeDataSizeException(int errorNumber, string message) : base(errorNumber, message) { }
        public LargeDataSizeException(string message, System.Exception innerException) : base(message, innerException) { }
        private LargeDataSizeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Thrown for code 9105, when the error correction level is not a valid one.
    /// </summary>
    [Serializable]
    public sealed class InvalidErrorCorrectionLevelException : BarcodeException
    {
        public InvalidErrorCorrectionLevelException() : base() { }
        public InvalidErrorCorrectionLevelException(int errorNumber) : base(errorNumber) { }
        public InvalidErrorCorrectionLevelException(string message) : base(message) { }
        public InvalidErrorCorrectionLevelException(int errorNumber, string message) : base(errorNumber, message) { }
        public InvalidErrorCorrectionLevelException(string message, System.Exception innerException) : base(message, innerException) { }
        private InvalidErrorCorrectionLevelException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Thrown for code 9106. The level itself is valid, but at that level the data does not fit in
    /// the symbol.
    /// </summary>
    [Serializable]
    public sealed class ErrorCorrectionLevelTooHighException : BarcodeException
    {
        public ErrorCorrectionLevelTooHighException() : base() { }
        public ErrorCorrectionLevelTooHighException(int errorNumber) : base(errorNumber) { }
        public ErrorCorrectionLevelTooHighException(string message) : base(message) { }
        public ErrorCorrectionLevelTooHighException(int errorNumber, string message) : base(errorNumber, message) { }
        public ErrorCorrectionLevelTooHighException(string message, System.Exception innerException) : base(message, innerException) { }
        private ErrorCorrectionLevelTooHighException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Thrown for code 9200, with a fixed message about parsing the stream.
    /// </summary>
    [Serializable]
    public sealed class StreamParseErrorException : BarcodeException
    {
        public StreamParseErrorException() : base() { }
        public StreamParseErrorException(int errorNumber) : base(errorNumber) { }
        public StreamParseErrorException(string message) : base(message) { }
        public StreamParseErrorException(int errorNumber, string message) : base(errorNumber, message) { }
        public StreamParseErrorException(string message, System.Exception innerException) : base(message, innerException) { }
        private StreamParseErrorException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Translates native result codes into exceptions. Its only method is static.
    /// </summary>
    internal class ErrorHandler
    {
        /// <summary>
        /// The private constructor keeps the class from being instantiated.
        /// </summary>
        private ErrorHandler()
        {
        }
        /// <summary>
        /// Never returns normally, because each case and the default throw. Callers therefore check
        /// for a non-zero result first: a 0 passed in would reach the default branch and throw a
        /// general error. barcodeId is only used for 9011, and the default IntPtr.Zero skips the
        /// native message lookup.
        /// </summary>
        public static void HandleBarcodeError(int errorNumber, IntPtr barcodeId = default(IntPtr))
        {
            // Cases are not in numeric order. Order has no effect in a switch, so a new code can
            // go anywhere, and a duplicate case label is rejected by the compiler.
            switch (errorNumber)
            {
                case 9000:
                    throw new OutOfMemoryException(errorNumber, "Out of Memory");
                case 9001:
                    throw new InvalidParameterException(errorNumber, "Invalid Parameter");
                case 9002:
                    throw new ParameterOutOfRangeException(errorNumber, "Parameter out of range");
                case 9003:
                    throw new InvalidBitmapException(errorNumber, "Invalid bitmap");
                case 9004:
                    throw new UnableReadBitmapException(errorNumber, "Unable to read bitmap");
                case 9006:
                    throw new InvalidIndexException(errorNumber, "Invalid index");
                case 9011:
                    IntPtr message;
                    // The native message can only be asked for when a barcode handle is known;
                    // without one, the generic license message below is thrown.
                    if (barcodeId != IntPtr.Zero)
                    {
                        // A non-zero result from this lookup is not reported. The code just falls
                        // back to the generic message, so the caller still sees the original 9011.
                        if (WorkerImports.WorkerGetLastErrorMessage(barcodeId, out message) == 0)
                        {
                            // The native text is read as an ANSI string. A null pointer yields
                            // null, which the emptiness test below treats the same as an empty
                            // message.
                            string lastErrorMessage = Marshal.PtrToStringAnsi(message);
                            if (!string.IsNullOrEmpty(lastErrorMessage))
                            {
                                throw new InvalidLicenseException(errorNumber, "The License failed validation: " + lastErrorMessage);
                            }
                        }
                    }
                    // Reached when there is no handle, when the lookup failed, or when the message
                    // was empty.
                    throw new InvalidLicenseException(errorNumber, "Invalid license");
                case 9012:
                    throw new TimeoutErrorException(errorNumber, "Timeout Error");
                case 9013:
                    throw new ImageNotAvailableException(errorNumber, "Image not available");
                case 9014:
                    throw new InternalErrorException(errorNumber, "Internal Error");
                case 9015:
                    throw new InvalidAreaException(errorNumber, "Area is outside required range");
                case 9200:
                    throw new StreamParseErrorException(errorNumber, "An error was encounted while parsing the stream");
                case 9005:
                    throw new UnsupportBarcodeTypeException(errorNumber, "Unsupported barcode type");
                case 9007:
                    throw new InvalidBarcodeValueException(errorNumber, "Invalid barcode value set");
                case 9008:
                    throw new InsufficientWidthException(errorNumber, "Insufficient barcode width");
                case 9009:
                    throw new InsufficientHeightException(errorNumber, "Insufficient barcode height");
                case 9010:
                    throw new UnableCreateUPCEException(errorNumber, "Unable to create UPC-E barcode");
                case 9100:
                    throw new PDF417EncodingException(errorNumber, "PDF417 encoding error");
                case 9101:
                    throw new RowCountException(errorNumber, "Invalid row count for the barcode type");
                case 9102:
                    throw new ColumnCountException(errorNumber, "Invalid column count for the barcode type");
                // 9103 has no case of its own, so, like any code not listed, it reaches the
                // default branch.
                case 9104:
                    throw new LargeDataSizeException(errorNumber, "Barcode data too large for the barcode symbol size");
                case 9105:
                    throw new InvalidErrorCorrectionLevelException(errorNumber, "Error correction level is invalid");
                case 9106:
                    throw new ErrorCorrectionLevelTooHighException(errorNumber, "Error correction level is too high, will not fit in barcode symbol with the data");
                default:
                    {
                        // An empty culture name gives the invariant culture, so the number is
                        // formatted without culture-specific characters. For example, 9300
                        // produces "General Barcode error  --> 9300".
                        System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo("");
                        string errMsg = errorNumber.ToString(cultureInfo);
                        throw new BarcodeException(errorNumber, "General Barcode error  --> " + errMsg);
                    }
            }
        }
    }
}
