/*
 * Loads a native barcode worker library once per process and exposes its exported functions to
 * managed code as typed static delegate fields. LoadWorkerDllFromResource counts each caller, has
 * a WorkerLoader initialise the library on the first call, and then RemapWorkerFunctions fills
 * every field whose name starts with "Worker" from the matching export. UnloadWorkerDll undoes one
 * count and terminates the loader when the count returns to zero. Calls must follow that order:
 * the fields stay null until a load has succeeded. Both load and unload hold a lock on the
 * WorkerImports type object, so they cannot interleave.
 */
#pragma warning disable 1591

using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Threading;
using Drarivan.Common;
using Drarivan.Loader.Net;

namespace Drarivan.BarcodeXpressSdk
{
	/// <summary>
	/// Static holder for the interop signatures and the loader state they depend on; no instance
	/// members are used, so all state is shared process-wide.
	/// </summary>
	class WorkerImports
	{
		/// <summary>
		/// Custom marshaler for string arguments whose native width depends on the operating
		/// system: narrow ANSI text on Linux, UTF-16 elsewhere. It is named on the parameters of
		/// _WorkerSetOEMLicenseKey and _WorkerSetSolutionName through MarshalTypeRef, and the
		/// interop layer calls its methods around each invocation.
		/// </summary>
		internal class WinLinuxStringMarshaler : ICustomMarshaler
		{
			/// <summary>
			/// Single shared instance handed back by GetInstance; it carries no per-call state, so
			/// one object can serve every parameter that names this marshaler.
			/// </summary>
			static WinLinuxStringMarshaler marshaler;
			/// <summary>
			/// Required by the ICustomMarshaler pattern: the runtime calls this static method to
			/// obtain the marshaler and passes the cookie from the MarshalAs attribute. The cookie
			/// is ignored, and the instance is created on the first call and reused afterwards.
			/// </summary>
			public static ICustomMarshaler GetInstance(string cookie)
			{
				if (marshaler == null)
				{
					marshaler = new WinLinuxStringMarshaler();
				}

				return marshaler;
			}

			/// <summary>
			/// A managed string needs no release after the call, so there is nothing to do here.
			/// </summary>
			public void CleanUpManagedData(object ManagedObj)
			{
			}

			/// <summary>
			/// Frees the unmanaged buffer allocated by MarshalManagedToNative; the StringToHGlobal
			/// functions allocate with the same allocator that FreeHGlobal releases, so the two
			/// must stay paired.
			/// </summary>
			public void CleanUpNativeData(IntPtr pNativeData)
			{
				Marshal.FreeHGlobal(pNativeData);
			}

			/// <summary>
			/// Returning -1 is the ICustomMarshaler convention for a type that is not marshaled as
			/// a fixed-size value.
			/// </summary>
			public int GetNativeDataSize()
			{
				return -1;
			}

			/// <summary>
			/// Copies the string into a newly allocated, null-terminated unmanaged buffer and
			/// returns its address. Anything that is not a string, including null, becomes
			/// IntPtr.Zero, so the native side receives a null pointer.
			/// </summary>
			public IntPtr MarshalManagedToNative(object ManagedObj)
			{
				if (!(ManagedObj is String))
				{
					return IntPtr.Zero;
				}

				// On Linux the text is converted to narrow characters; on other systems it is
				// copied as two-byte UTF-16 units. For the four-character string "abcd" that is 5
				// bytes on Linux and 10 bytes elsewhere, terminator included.
				if (NativeOS.IsLinux)
				{
					return Marshal.StringToHGlobalAnsi((String)ManagedObj);
				}
				else
				{
					return Marshal.StringToHGlobalUni((String)ManagedObj);
				}
			}

			/// <summary>
			/// Reads a null-terminated native string with the same width rule as the
			/// managed-to-native direction, so a value round-trips with one encoding.
			/// </summary>
			public object MarshalNativeToManaged(IntPtr pNativeData)
			{
				if (NativeOS.IsLinux)
				{
					return Marshal.PtrToStringAnsi(pNativeData);
				}
				else
				{
					return Marshal.PtrToStringUni(pNativeData);
				}
			}
		}

		/// <summary>
		/// Passed unchanged to both loader initialisers together with the library name and resource
		/// name.
		/// </summary>
		private const String barcodeGuid = "{D8B7C7DD-63B6-4783-A121-2A5E7F05D5B6}";
		/// <summary>
		/// Loader for the native library; replaced on each fresh load and used by
		/// RemapWorkerFunctions to resolve exports and by UnloadWorkerDll to terminate.
		/// </summary>
		private static WorkerLoader workerLoader;
		/// <summary>
		/// Number of callers that have loaded the library and not yet unloaded it. It is
		/// incremented by every LoadWorkerDllFromResource call, including those that find the
		/// library already loaded, and decremented once per UnloadWorkerDll call.
		/// </summary>
		private static int instanceCount = 0;
		/// <summary>
		/// True between a successful load and the final unload; it guards against loading twice and
		/// against decrementing the count when nothing is loaded.
		/// </summary>
		private static bool workerDllLoaded = false;

		/// <summary>
		/// Callback signature passed to _WorkerInitialize. It has no UnmanagedFunctionPointer
		/// attribute, so it uses the runtime's default convention. A delegate handed to native code
		/// must stay referenced on the managed side for as long as the library may call it, or the
		/// collector may reclaim it.
		/// </summary>
		internal delegate bool DesignRunProc(IntPtr workspaceID);

		/// <summary>
		/// Every delegate below uses stdcall and, except where it returns bool, gives back an int
		/// status code, with results coming through out parameters. The first argument is the
		/// barcode handle produced by _WorkerInitializeBarcode, except for the workspace functions.
		/// Here the native function receives an image handle and reports through pCount how many
		/// results were found.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerAnalyzeBarcode(
			IntPtr barcodeID, 
			IntPtr hDIB,
			out int pCount);

		/// <summary>
		/// Analyses raw pixel data rather than an image handle: the caller passes dimensions, row
		/// stride, a pixel pointer, the bit depth, and for palettised images the palette entries
		/// and how many of them are used. The palette is marked In, so it is copied to native
		/// memory and no changes are copied back.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerAnalyzeBarcodeBitmap(
			IntPtr barcodeID, 
            int height, 
            int width, 
            int stride, 
            int color, 
            IntPtr pPixels, 
            out int pCount,
            int bitsPerPixel,
			[In] int[] palette,
            int colorsUsed);

		/// <summary>
		/// Variant of the bitmap analysis for one-bit-per-pixel data, with no bit depth or palette
		/// arguments; the pixel pointer must stay valid for the whole call.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerAnalyzeBarcodeBitmap1bpp(
			IntPtr barcodeID, 
            int height,
            int width,
            int stride,
            int color,
            IntPtr pPixels,
            out int pCount);

		/// <summary>
		/// The string is always marshaled as a null-terminated UTF-16 pointer, unlike the
		/// parameters that use WinLinuxStringMarshaler.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerBarcodeReadFromStream(
			IntPtr barcodeID, 
		    [MarshalAs(UnmanagedType.LPWStr)] String Stream);

		/// <summary>
		/// Native code returns a pointer through Stream; the caller converts it to managed text,
		/// and ownership of that memory is decided by the library.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerBarcodeWriteToStream(
			IntPtr barcodeID,
			out IntPtr Stream);

		/// <summary>
		/// Takes no handle and returns bool, which the marshaler maps to a four-byte integer where
		/// zero is false.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate bool _WorkerCanDestroy();

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerCreateBarcode(
			IntPtr barcodeID, 
			out IntPtr hDIB);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerCreateBarcodeHBitmap(
			IntPtr barcodeID, 
		    out IntPtr hBitmap);

		/// <summary>
		/// Releases a graphics object returned by the library; isFont tells the native side whether
		/// the handle is a font rather than a bitmap.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate bool _WorkerDeleteGdiObject(
			IntPtr barcodeID, 
		    IntPtr hBitmap,
		    bool isFont);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerDestroyBarcode(
			IntPtr barcodeID);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerDestroyWorkspace(
			IntPtr workspaceID);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetAdditionalReadingPass(
			IntPtr barcodeID, 
		    out int pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetAdjustBarWidth(
			IntPtr barcodeID, 
		    out int pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetAppendCheckSum(
			IntPtr barcodeID, 
		    out int pVal);

		/// <summary>
		/// Reports a rectangle as four separate out values; _WorkerSetArea takes the same four
		/// values in the same x, y, width, height order.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetArea(
			IntPtr barcodeID, 
		    out int pX,
		    out int pY,
		    out int pWidth,
		    out int pHeight);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetAustralianPostCustomDecodeMode(
			IntPtr barcodeID,
			out int pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetAutoSize(
			IntPtr barcodeID, 
		    out int pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetBarWidth(
			IntPtr barcodeID, 
		    out int pVal);

		/// <summary>
		/// Barcode type values cross the boundary as 64-bit long, both here and in
		/// _WorkerGetBarcodeTypes, _WorkerSetBarcodeType, _WorkerSetBarcodeTypes and
		/// _WorkerGetResultType, so a caller must not narrow them to int.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetBarcodeType(
			IntPtr barcodeID, 
		    out long pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetBarcodeTypes(
			IntPtr barcodeID, 
		    out long pVal);

		/// <summary>
		/// Text results come back as raw pointers through out IntPtr, in this getter and in those
		/// for the debug log file, last error message, result name and result value, and must be
		/// converted by the caller.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetBarcodeValue(
			IntPtr barcodeID, 
		    out IntPtr pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetCheckSum(
			IntPtr barcodeID, 
		    out int pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetCode39StartStopPatternsAreMandatory(
			IntPtr barcodeID,
			out int pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetDebug(
			IntPtr barcodeID, 
		    out int pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetDebugLogFile(
			IntPtr barcodeID, 
		    out IntPtr pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetErrorLevel(
			IntPtr barcodeID, 
		    out int pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetEvalMode(
			IntPtr barcodeID, 
		    out int pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetGrayscaleProcessing(
			IntPtr barcodeID, 
		    out int pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetHeight(
			IntPtr barcodeID, 
		    out int pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetHorizontalTextGap(
			IntPtr barcodeID, 
		    out int pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetHorizontalWhiteSpace(
			IntPtr barcodeID, 
		    out int pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetIncludeControlCharacters(
			IntPtr barcodeID, 
		    out int pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetInkColor(
			IntPtr barcodeID, 
		    out int pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetLastErrorMessage(
			IntPtr barcodeID, 
		    out IntPtr pMessage);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetMakeBarcode2DColumnsCreated(
			IntPtr barcodeID, 
		    out int pColumns);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetMakeBarcode2DRows(
			IntPtr barcodeID, 
		    out int Rows);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetMakeBarcode2DRowsCreated(
			IntPtr barcodeID, 
		    out int pRows);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetMakeBarcodeDataValueLength(
			IntPtr barcodeID, 
		    out int pDataValueLength);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetMakeBarcodeErrorCorrectionLevel(
			IntPtr barcodeID, 
		    out int pErrorCorrectionLevel);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetMakeBarcodeErrorCorrectionLevelUsed(
			IntPtr barcodeID, 
		    out int pErrorCorrectionLevel);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetMaximumBarcodes(
			IntPtr barcodeID, 
		    out int pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetMinimumBarHeight(
			IntPtr barcodeID, 
		    out int pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetMinimumBarWidth(
			IntPtr barcodeID, 
		    out int pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetMinimumBarcodeSize(
			IntPtr barcodeID, 
		    out int pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetOrientation(
			IntPtr barcodeID, 
		    out int pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetOutsideTextFont(
			IntPtr barcodeID, 
		    out IntPtr pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetOutsideVerticalTextOffset(
			IntPtr barcodeID, 
		    out int pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetRequiredHeight(
			IntPtr barcodeID, 
		    out int pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetRequiredWidth(
			IntPtr barcodeID, 
		    out int pVal);

		/// <summary>
		/// The per-result getters from here onward take a resultIndex that selects one detected
		/// barcode; the count to iterate over is the pCount produced by the analyse calls.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetResult2DColumns(
			IntPtr barcodeID, 
		    int resultIndex,
            out int pColumns);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetResult2DColumnsDetected(
			IntPtr barcodeID, 
		    int resultIndex,
		    out int pCount);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetResult2DErrorCorrectionLevel(
			IntPtr barcodeID, 
		    int resultIndex,
		    out int pECL);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetResult2DRows(
			IntPtr barcodeID, 
		    int resultIndex,
		    out int pRows);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetResult2DRowsDetected(
			IntPtr barcodeID, 
		    int resultIndex,
		    out int pCount);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetResultArea(
			IntPtr barcodeID, 
		    int resultIndex,
		    out int pX,
		    out int pY,
		    out int pWidth,
		    out int pHeight);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetResultConfidence(
			IntPtr barcodeID, 
		    int resultIndex,
		    out int pConfidence);

		/// <summary>
		/// Fetches one character of a result per call, selected by resultIndex and charIndex;
		/// _WorkerGetResultLength supplies the upper bound for charIndex, and
		/// _WorkerGetResultDataAsByte returns the same position as a raw byte.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetResultData(
			IntPtr barcodeID, 
		    int resultIndex,
		    int charIndex,
		    out char pValue);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetResultDataAsByte(
			IntPtr barcodeID, 
		    int resultIndex,
		    int charIndex,
		    out byte pValue);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetResultLength(
			IntPtr barcodeID, 
		    int resultIndex,
		    out int pLength);

		/// <summary>
		/// Returns one mode transition per call as a pair of outputs;
		/// _WorkerGetResultModeTransitionLength reports how many transitionIndex values exist for a
		/// result.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetResultModeTransition(
			IntPtr barcodeID, 
		    int resultIndex,
		    int transitionIndex,
		    out int modeTransitionIndex,
		    out int modeTransitionType);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetResultModeTransitionLength(
			IntPtr barcodeID, 
		    int resultIndex, 
		    out int pLength);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetResultName(
			IntPtr barcodeID, 
		    int resultIndex,
		    out IntPtr pName);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetResultNumberCheckSumChars(
			IntPtr barcodeID, 
		    int resultIndex,
		    out int pValue);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetResultPoint1(
			IntPtr barcodeID, 
		    int resultIndex,
		    out int pX,
		    out int pY);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetResultPoint2(
			IntPtr barcodeID,
		    int resultIndex,
		    out int pX,
		    out int pY);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetResultPoint3(
			IntPtr barcodeID, 
		    int resultIndex,
		    out int pX,
		    out int pY);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetResultPoint4(
			IntPtr barcodeID, 
		    int resultIndex,
		    out int pX,
		    out int pY);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetResultSkew(
			IntPtr barcodeID, 
		    int resultIndex,
		    out int pSkew);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetResultType(
			IntPtr barcodeID, 
		    int resultIndex,
		    out long pType);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetResultValidCheckSum(
			IntPtr barcodeID, 
		    int resultIndex,
		    out int pValue);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetResultValue(
			IntPtr barcodeID, 
		    int resultIndex,
		    out IntPtr pValue);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetReturnPossibleBarcodes(
			IntPtr barcodeID, 
		    out int pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetRoyalMailVariableLengthDecoding(
			IntPtr barcodeID,
			out int pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetShowText(
			IntPtr barcodeID, 
		    out int pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetTextFont(
			IntPtr barcodeID, 
		    out IntPtr pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetTextNotchPercent(
			IntPtr barcodeID, 
		    out int pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetTraceDistance(
			IntPtr barcodeID, 
		    out int pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetVerticalTextGap(
			IntPtr barcodeID, 
		    out int pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetVerticalWhiteSpace(
			IntPtr barcodeID, 
		    out int pVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerGetWidth(
			IntPtr barcodeID, 
		    out int pVal);

		/// <summary>
		/// Creates a workspace and returns its handle through workspaceID. The component name is
		/// sent as UTF-16, and pfnDR with pUser is handed to native code, so the delegate passed
		/// must outlive the workspace.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerInitialize(
			out IntPtr workspaceID,
		    [MarshalAs(UnmanagedType.LPWStr)] String componentName,
		    Int32 controlType,
			DesignRunProc pfnDR,
			IntPtr pUser);

		/// <summary>
		/// Creates a barcode handle inside an existing workspace; that handle is the first argument
		/// to almost every other function here.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerInitializeBarcode(
			IntPtr workspaceID, 
		    out IntPtr barcodeID);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetAdditionalReadingPass(
			IntPtr barcodeID, 
		    int newVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetAdjustBarWidth(
			IntPtr barcodeID, 
		    int newVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetAppendCheckSum(
			IntPtr barcodeID, 
		    int newVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetArea(
			IntPtr barcodeID, 
		    int newX,
		    int newY,
		    int newWidth,
		    int newHeight);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetAustralianPostCustomDecodeMode(
			IntPtr barcodeID, 
			int newVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetAutoSize(
			IntPtr barcodeID, 
		    int newVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetBarcodeType(
			IntPtr barcodeID, 
		    long newVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetBarcodeTypes(
			IntPtr barcodeID, 
		    long newVal);

		/// <summary>
		/// Like the stream reader, the value is marshaled as a null-terminated UTF-16 pointer
		/// regardless of operating system.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetBarcodeValue(
			IntPtr barcodeID, 
		    [MarshalAs(UnmanagedType.LPWStr)] String newVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetCheckSum(
			IntPtr barcodeID, 
		    int newVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetCode39StartStopPatternsAreMandatory(
			IntPtr barcodeID,
			int newVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetDebug(
			IntPtr barcodeID, 
		    int newVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetDebugLogFile(
			IntPtr barcodeID, 
		    [MarshalAs(UnmanagedType.LPWStr)] String newVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetErrorLevel(
			IntPtr barcodeID, 
		    int newVal);

		/// <summary>
		/// The enum argument is passed as its underlying integer, while _WorkerGetEvalMode returns
		/// the mode as a plain int.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetEvalMode(
			IntPtr barcodeID,
			EvaluationMode mode);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetGrayscaleProcessing(
			IntPtr barcodeID, 
		    int newVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetHeight(
			IntPtr barcodeID, 
		    int newVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetHorizontalTextGap(
			IntPtr barcodeID, 
		    int newVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetHorizontalWhiteSpace(
			IntPtr barcodeID, 
		    int newVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetIncludeControlCharacters(
			IntPtr barcodeID, 
		    int newVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetInkColor(
			IntPtr barcodeID, 
		    int newVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetMakeBarcode2DColumns(
			IntPtr barcodeID, 
		    int aColumns);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetMakeBarcode2DRows(
			IntPtr barcodeID, 
		    int Rows);

		/// <summary>
		/// The byte array is passed as a pointer to its first element, and aDataValue carries the
		/// count because native code cannot learn the array length from the pointer.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetMakeBarcodeDataValue(
			IntPtr barcodeID, 
		    byte[] pDataValue,
		    int aDataValue);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetMakeBarcodeErrorCorrectionLevel(
			IntPtr barcodeID, 
		    int aErrorCorrectionLevel);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetMaximumBarcodes(
			IntPtr barcodeID, 
		    int newVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetMinimumBarHeight(
			IntPtr barcodeID, 
		    int newVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetMinimumBarWidth(
			IntPtr barcodeID, 
		    int newVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetMinimumBarcodeSize(
			IntPtr barcodeID, 
		    int newVal);

		/// <summary>
		/// Uses WinLinuxStringMarshaler, so the key reaches native code as narrow text on Linux and
		/// UTF-16 elsewhere, and its buffer is freed after the call through CleanUpNativeData.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetOEMLicenseKey(
			IntPtr barcodeID,
		    [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(WinLinuxStringMarshaler))] String unlockString);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetOrientation(
			IntPtr barcodeID, 
		    int newVal);

		/// <summary>
		/// Font values are exchanged as raw handles here and in _WorkerSetTextFont; the font
		/// getters return handles the same way.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetOutsideTextFont(
			IntPtr barcodeID, 
		    IntPtr newVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetOutsideVerticalTextOffset(
			IntPtr barcodeID, 
		    int newVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetReturnPossibleBarcodes(
			IntPtr barcodeID, 
		    int newVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetRoyalMailVariableLengthDecoding(
			IntPtr barcodeID,
			int newVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetShowText(
			IntPtr barcodeID, 
		    int newVal);

		/// <summary>
		/// Takes four separate 32-bit unsigned words after the barcode handle.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetSolutionKey(
			IntPtr barcodeID, 
		    UInt32 dw1,
		    UInt32 dw2,
		    UInt32 dw3,
		    UInt32 dw4);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetSolutionName(
			IntPtr barcodeID,
		    [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(WinLinuxStringMarshaler))] String solutionName);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetTextFont(
			IntPtr barcodeID, 
		    IntPtr newVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetTextNotchPercent(
			IntPtr barcodeID, 
		    int newVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetTraceDistance(
			IntPtr barcodeID, 
		    int newVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetVerticalTextGap(
			IntPtr barcodeID, 
		    int newVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetVerticalWhiteSpace(
			IntPtr barcodeID, 
		    int newVal);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int _WorkerSetWidth(
			IntPtr barcodeID, 
		    int newVal);

		/// <summary>
		/// Delegate fields filled by RemapWorkerFunctions. Each field name, prefixed with an
		/// underscore, must equal the name of its nested delegate type, and must equal the exported
		/// symbol name. A field whose export is missing stays null, and calling it throws
		/// NullReferenceException.
		/// </summary>
		internal static _WorkerAnalyzeBarcode WorkerAnalyzeBarcode;
		internal static _WorkerAnalyzeBarcodeBitmap WorkerAnalyzeBarcodeBitmap;
		internal static _WorkerAnalyzeBarcodeBitmap1bpp WorkerAnalyzeBarcodeBitmap1bpp;
		internal static _WorkerBarcodeReadFromStream WorkerBarcodeReadFromStream;
		internal static _WorkerBarcodeWriteToStream WorkerBarcodeWriteToStream;
		internal static _WorkerCanDestroy WorkerCanDestroy;
		internal static _WorkerCreateBarcode WorkerCreateBarcode;
		internal static _WorkerCreateBarcodeHBitmap WorkerCreateBarcodeHBitmap;
		internal static _WorkerDeleteGdiObject WorkerDeleteGdiObject;
		internal static _WorkerDestroyBarcode WorkerDestroyBarcode;
		internal static _WorkerDestroyWorkspace WorkerDestroyWorkspace;
		internal static _WorkerGetAdditionalReadingPass WorkerGetAdditionalReadingPass;
		internal static _WorkerGetAdjustBarWidth WorkerGetAdjustBarWidth;
		internal static _WorkerGetAppendCheckSum WorkerGetAppendCheckSum;
		internal static _WorkerGetArea WorkerGetArea;
		internal static _WorkerGetAustralianPostCustomDecodeMode WorkerGetAustralianPostCustomDecodeMode;
		internal static _WorkerGetAutoSize WorkerGetAutoSize;
		internal static _WorkerGetBarcodeType WorkerGetBarcodeType;
		internal static _WorkerGetBarcodeTypes WorkerGetBarcodeTypes;
		internal static _WorkerGetBarcodeValue WorkerGetBarcodeValue;
		internal static _WorkerGetBarWidth WorkerGetBarWidth;
		internal static _WorkerGetCheckSum WorkerGetCheckSum;
		internal static _WorkerGetCode39StartStopPatternsAreMandatory WorkerGetCode39StartStopPatternsAreMandatory;
		internal static _WorkerGetDebug WorkerGetDebug;
		internal static _WorkerGetDebugLogFile WorkerGetDebugLogFile;
		internal static _WorkerGetErrorLevel WorkerGetErrorLevel;
		internal static _WorkerGetEvalMode WorkerGetEvalMode;
		internal static _WorkerGetGrayscaleProcessing WorkerGetGrayscaleProcessing;
		internal static _WorkerGetHeight WorkerGetHeight;
		internal static _WorkerGetHorizontalTextGap WorkerGetHorizontalTextGap;
		internal static _WorkerGetHorizontalWhiteSpace WorkerGetHorizontalWhiteSpace;
		internal static _WorkerGetIncludeControlCharacters WorkerGetIncludeControlCharacters;
		internal static _WorkerGetInkColor WorkerGetInkColor;
		internal static _WorkerGetLastErrorMessage WorkerGetLastErrorMessage;
		internal static _WorkerGetMakeBarcode2DColumnsCreated WorkerGetMakeBarcode2DColumnsCreated;
		internal static _WorkerGetMakeBarcode2DRows WorkerGetMakeBarcode2DRows;
		internal static _WorkerGetMakeBarcode2DRowsCreated WorkerGetMakeBarcode2DRowsCreated;
		internal static _WorkerGetMakeBarcodeDataValueLength WorkerGetMakeBarcodeDataValueLength;
		internal static _WorkerGetMakeBarcodeErrorCorrectionLevel WorkerGetMakeBarcodeErrorCorrectionLevel;
		internal static _WorkerGetMakeBarcodeErrorCorrectionLevelUsed WorkerGetMakeBarcodeErrorCorrectionLevelUsed;
		internal static _WorkerGetMaximumBarcodes WorkerGetMaximumBarcodes;
		internal static _WorkerGetMinimumBarcodeSize WorkerGetMinimumBarcodeSize;
		internal static _WorkerGetMinimumBarHeight WorkerGetMinimumBarHeight;
		internal static _WorkerGetMinimumBarWidth WorkerGetMinimumBarWidth;
		internal static _WorkerGetOrientation WorkerGetOrientation;
		internal static _WorkerGetOutsideTextFont WorkerGetOutsideTextFont;
		internal static _WorkerGetOutsideVerticalTextOffset WorkerGetOutsideVerticalTextOffset;
		internal static _WorkerGetRequiredHeight WorkerGetRequiredHeight;
		internal static _WorkerGetRequiredWidth WorkerGetRequiredWidth;
		internal static _WorkerGetResult2DColumns WorkerGetResult2DColumns;
		internal static _WorkerGetResult2DColumnsDetected WorkerGetResult2DColumnsDetected;
		internal static _WorkerGetResult2DErrorCorrectionLevel WorkerGetResult2DErrorCorrectionLevel;
		internal static _WorkerGetResult2DRows WorkerGetResult2DRows;
		internal static _WorkerGetResult2DRowsDetected WorkerGetResult2DRowsDetected;
		internal static _WorkerGetResultArea WorkerGetResultArea;
		internal static _WorkerGetResultConfidence WorkerGetResultConfidence;
		internal static _WorkerGetResultData WorkerGetResultData;
		internal static _WorkerGetResultDataAsByte WorkerGetResultDataAsByte;
		internal static _WorkerGetResultLength WorkerGetResultLength;
		internal static _WorkerGetResultModeTransition WorkerGetResultModeTransition;
		internal static _WorkerGetResultModeTransitionLength WorkerGetResultModeTransitionLength;
		internal static _WorkerGetResultName WorkerGetResultName;
		internal static _WorkerGetResultNumberCheckSumChars WorkerGetResultNumberCheckSumChars;
		internal static _WorkerGetResultPoint1 WorkerGetResultPoint1;
		internal static _WorkerGetResultPoint2 WorkerGetResultPoint2;
		internal static _WorkerGetResultPoint3 WorkerGetResultPoint3;
		internal static _WorkerGetResultPoint4 WorkerGetResultPoint4;
		internal static _WorkerGetResultSkew WorkerGetResultSkew;
		internal static _WorkerGetResultType WorkerGetResultType;
		internal static _WorkerGetResultValidCheckSum WorkerGetResultValidCheckSum;
		internal static _WorkerGetResultValue WorkerGetResultValue;
		internal static _WorkerGetReturnPossibleBarcodes WorkerGetReturnPossibleBarcodes;
		internal static _WorkerGetRoyalMailVariableLengthDecoding WorkerGetRoyalMailVariableLengthDecoding;
		internal static _WorkerGetShowText WorkerGetShowText;
		internal static _WorkerGetTextFont WorkerGetTextFont;
		internal static _WorkerGetTextNotchPercent WorkerGetTextNotchPercent;
		internal static _WorkerGetTraceDistance WorkerGetTraceDistance;
		internal static _WorkerGetVerticalTextGap WorkerGetVerticalTextGap;
		internal static _WorkerGetVerticalWhiteSpace WorkerGetVerticalWhiteSpace;
		internal static _WorkerGetWidth WorkerGetWidth;
		internal static _WorkerInitialize WorkerInitialize;
		internal static _WorkerInitializeBarcode WorkerInitializeBarcode;
		internal static _WorkerSetAdditionalReadingPass WorkerSetAdditionalReadingPass;
		internal static _WorkerSetAdjustBarWidth WorkerSetAdjustBarWidth;
		internal static _WorkerSetAppendCheckSum WorkerSetAppendCheckSum;
		internal static _WorkerSetArea WorkerSetArea;
		internal static _WorkerSetAustralianPostCustomDecodeMode WorkerSetAustralianPostCustomDecodeMode;
		internal static _WorkerSetAutoSize WorkerSetAutoSize;
		internal static _WorkerSetBarcodeType WorkerSetBarcodeType;
		internal static _WorkerSetBarcodeTypes WorkerSetBarcodeTypes;
		internal static _WorkerSetBarcodeValue WorkerSetBarcodeValue;
		internal static _WorkerSetCheckSum WorkerSetCheckSum;
		internal static _WorkerSetCode39StartStopPatternsAreMandatory WorkerSetCode39StartStopPatternsAreMandatory;
		internal static _WorkerSetDebug WorkerSetDebug;
		internal static _WorkerSetDebugLogFile WorkerSetDebugLogFile;
		internal static _WorkerSetErrorLevel WorkerSetErrorLevel;
		internal static _WorkerSetEvalMode WorkerSetEvalMode;
		internal static _WorkerSetGrayscaleProcessing WorkerSetGrayscaleProcessing;
		internal static _WorkerSetHeight WorkerSetHeight;
		internal static _WorkerSetHorizontalTextGap WorkerSetHorizontalTextGap;
		internal static _WorkerSetHorizontalWhiteSpace WorkerSetHorizontalWhiteSpace;
		internal static _WorkerSetIncludeControlCharacters WorkerSetIncludeControlCharacters;
		internal static _WorkerSetInkColor WorkerSetInkColor;
		internal static _WorkerSetMakeBarcode2DColumns WorkerSetMakeBarcode2DColumns;
		internal static _WorkerSetMakeBarcode2DRows WorkerSetMakeBarcode2DRows;
		internal static _WorkerSetMakeBarcodeDataValue WorkerSetMakeBarcodeDataValue;
		internal static _WorkerSetMakeBarcodeErrorCorrectionLevel WorkerSetMakeBarcodeErrorCorrectionLevel;
		internal static _WorkerSetMaximumBarcodes WorkerSetMaximumBarcodes;
		internal static _WorkerSetMinimumBarcodeSize WorkerSetMinimumBarcodeSize;
		internal static _WorkerSetMinimumBarHeight WorkerSetMinimumBarHeight;
		internal static _WorkerSetMinimumBarWidth WorkerSetMinimumBarWidth;
		internal static _WorkerSetOEMLicenseKey WorkerSetOEMLicenseKey;
		internal static _WorkerSetOrientation WorkerSetOrientation;
		internal static _WorkerSetOutsideTextFont WorkerSetOutsideTextFont;
		internal static _WorkerSetOutsideVerticalTextOffset WorkerSetOutsideVerticalTextOffset;
		internal static _WorkerSetReturnPossibleBarcodes WorkerSetReturnPossibleBarcodes;
		internal static _WorkerSetRoyalMailVariableLengthDecoding WorkerSetRoyalMailVariableLengthDecoding;
		internal static _WorkerSetShowText WorkerSetShowText;
		internal static _WorkerSetSolutionKey WorkerSetSolutionKey;
		internal static _WorkerSetSolutionName WorkerSetSolutionName;
		internal static _WorkerSetTextFont WorkerSetTextFont;
		internal static _WorkerSetTextNotchPercent WorkerSetTextNotchPercent;
		internal static _WorkerSetTraceDistance WorkerSetTraceDistance;
		internal static _WorkerSetVerticalTextGap WorkerSetVerticalTextGap;
		internal static _WorkerSetVerticalWhiteSpace WorkerSetVerticalWhiteSpace;
		internal static _WorkerSetWidth WorkerSetWidth;

		/// <summary>
		/// Passes a fixed key string through WorkerSetOEMLicenseKey and returns that call's status
		/// code unchanged; it needs a loaded library and a valid barcode handle.
		/// </summary>
		internal static int SwitchToUnlicensedEvaluationMode(IntPtr barcodeID)
        {
			return WorkerSetOEMLicenseKey(barcodeID, "<EVALUATION_LICENSE_KEY>");
        }

		/// <summary>
		/// Supplies the library file name passed to the loader; the same value is used to build the
		/// resource name.
		/// </summary>
		private static String GetWorkerDllName()
		{
			return WorkerName.workerDLL;
		}

		/// <summary>
		/// Prefixes the library file name with the namespace, matching how .NET names embedded
		/// manifest resources.
		/// </summary>
		private static String GetWorkerDllResourceName()
		{
			return "Drarivan.BarcodeXpressSdk." + WorkerName.workerDLL;
		}

		/// <summary>
		/// Registers one user of the native library and loads it on the first registration. An
		/// empty or null ssmDirectory selects the default path; a non-empty one is set on the
		/// loader before the file-based initialiser runs. On failure the count is rolled back
		/// before the exception propagates, so a failed call needs no matching UnloadWorkerDll.
		/// </summary>
		internal static void LoadWorkerDllFromResource(String ssmDirectory)
		{
			// Holding the type lock makes the check of workerDllLoaded, the load and the flag
			// update one step, so two threads cannot both load.
			lock (typeof(WorkerImports))
			{
				// Counted before the loaded check, so every successful call is balanced by one
				// UnloadWorkerDll. For example, three loads leave the count at 3, and the library
				// is terminated only by the third unload.
				Interlocked.Increment(ref instanceCount);
				try
				{
					// Later callers skip this block and only add to the count.
					if (workerDllLoaded == false)
					{
						workerLoader = new WorkerLoader();
						// Three paths: an explicit directory or Linux both use the file-based
						// initialiser, and the explicit directory is set as DefaultSSMPath first;
						// any other system uses the memory variant.
						if (ssmDirectory != null && ssmDirectory.Length > 0)
						{
							workerLoader.DefaultSSMPath = ssmDirectory;
							workerLoader.WorkerLoaderInitialize(GetWorkerDllName(), barcodeGuid, GetWorkerDllResourceName());
						}
						else if (NativeOS.IsLinux)
						{
							workerLoader.WorkerLoaderInitialize(GetWorkerDllName(), barcodeGuid, GetWorkerDllResourceName());
						}
						else
						{
							workerLoader.WorkerLoaderInitializeMemory(GetWorkerDllName(), barcodeGuid, GetWorkerDllResourceName());
						}

						// Functions are bound before the flag is set, so if binding throws, the
						// flag stays false and the next call retries the whole load.
						RemapWorkerFunctions(IntPtr.Zero);
						workerDllLoaded = true;
					}
				}
				catch (WorkerLoaderException wle)
				{
					// Undo the increment made above, because this caller never got a usable
					// library.
					Interlocked.Decrement(ref instanceCount);
					// If the extracted library file exists, the failure is reported as an
					// InternalErrorException with a general message; otherwise the loader's own
					// exception is rethrown.
					if (System.IO.File.Exists(workerLoader.GetExtractionNameAndPath()))
					{
						throw new InternalErrorException("Could not initialize BarcodeXpress, are all of the correct files on this PC?");
					}
					else
					{
						throw wle;
					}
				}
				catch (Exception e)
				{
					// Any other failure also rolls back the count before rethrowing.
					Interlocked.Decrement(ref instanceCount);
					throw e;
				}
			}
		}

		/// <summary>
		/// Binds each delegate field to its native export by reflection, so adding a function only
		/// needs a new nested delegate type and a field with the matching name.
		/// </summary>
		private static void RemapWorkerFunctions(IntPtr manualHandle)
		{
			Type thisType = typeof(WorkerImports);
			// Internal static fields count as NonPublic to reflection, so this finds the delegate
			// fields as well as the private loader fields.
			FieldInfo[] fields = thisType.GetFields(BindingFlags.NonPublic | BindingFlags.Static);
			foreach (FieldInfo fi in fields)
			{
				// The comparison is case-sensitive, so workerLoader, workerDllLoaded and
				// instanceCount are skipped because they start with a lower-case letter.
				if (fi.Name.StartsWith("Worker"))
				{
					// Nested types are looked up with a plus sign between the outer and inner
					// names; for WorkerGetWidth the lookup is WorkerImports' full name followed by
					// "+_WorkerGetWidth".
					Type delType = Type.GetType(thisType.FullName + "+_" + fi.Name);
					IntPtr functionPointer = IntPtr.Zero;

					// The export is looked up by the field name itself, so the field name must
					// match the native symbol exactly.
					functionPointer = workerLoader.WorkerLoaderGetProcAddress(fi.Name);

					// A missing export leaves the field unchanged instead of failing the load, so
					// the error surfaces only when that delegate is called.
					if (functionPointer != IntPtr.Zero)
					{
						fi.SetValue(null, Marshal.GetDelegateForFunctionPointer(functionPointer, delType));
					}
				}
			}
		}

		/// <summary>
		/// Releases one registration made by LoadWorkerDllFromResource and terminates the loader
		/// when none remain. When the library is not loaded the call does nothing and leaves the
		/// count alone.
		/// </summary>
		internal static void UnloadWorkerDll()
		{
			lock (typeof(WorkerImports))
			{
				if (workerDllLoaded == true)
				{
					// Only the call that brings the count to zero terminates the loader and clears
					// the flag, so a later load starts over with a new WorkerLoader. The delegate
					// fields keep their previous values until that rebinding.
					if (Interlocked.Decrement(ref instanceCount) == 0)
					{
						workerLoader.WorkerLoaderTerminate();
						workerDllLoaded = false;
					}
				}
			}
		}
	}
}
#pragma warning restore
