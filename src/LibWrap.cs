/*
 * Declares P/Invoke entry points into the native EZConfigW32 library for four kinds of opaque
 * handle: a writer, a reader, a barcode bit encoder and a barcode image encoder. Each group has an
 * Open call that returns an IntPtr, which the rest of that group takes as its first argument, and
 * a Close call that takes the same handle and returns void. The signatures chain the groups:
 * BCBitEncoderLoadFromEZConfig takes a writer handle and a barcode index, and
 * BCImgEncoderLoadFromBitEncoder takes a bit encoder handle, so data can pass from writer to bit
 * encoder to image encoder. The class holds no state and frees nothing, so callers own every
 * handle they open.
 */
using System;
using System.Runtime.InteropServices;

namespace LANLETIX.DataCollection.EZConfig
{
	/// <summary>
	/// The class is internal because it has no access modifier, and its members are all static
	/// extern, so every call goes straight to a native export resolved from the method name. Every
	/// import sets SetLastError, so Marshal.GetLastWin32Error is meaningful only when read right
	/// after the call and before any other interop call. CharSet.Unicode makes every String
	/// argument arrive as a UTF-16 wide string. The DLL name is spelled with both ".DLL" and
	/// ".Dll"; Windows matches file names without regard to case, so both spellings load one
	/// module.
	/// </summary>
	class LibWrap
	{
        /* Constructors */
		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern IntPtr EZCWriterOpen(EZC_DataFlags dwDataFlags, EZC_BarcodeFlags dwBarcodeFlags, int nId);

		/// <summary>
		/// Returns void, so a failed close cannot be detected from managed code.
		/// </summary>
		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern void EZCWriterClose(System.IntPtr hWriter);

		/// <summary>
		/// Like most calls here, it returns a raw byte instead of a bool, so the caller decides
		/// which values mean success. The error accessors below take the same handle.
		/// </summary>
		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte EZCWriterClear(System.IntPtr hWriter);

		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int EZCWriterGetLastErr(System.IntPtr hWriter);

		/// <summary>
		/// Returns a bare IntPtr instead of a String, so the marshaller neither copies the text nor
		/// frees the native memory. The caller has to convert the pointer to a string itself.
		/// </summary>
		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern IntPtr EZCWriterGetLastErrDesc(System.IntPtr hWriter); 

		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int EZCWriterGetVersion(System.IntPtr hWriter); 

		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int EZCWriterGetDataSize(System.IntPtr hWriter); 

		/// <summary>
		/// Flag enums are marshalled as their underlying integer type, so combined bits pass
		/// through unchanged in both directions.
		/// </summary>
		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern EZC_DataFlags EZCWriterGetDataFlags(System.IntPtr hWriter); 

		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte EZCWriterSetDataFlags(System.IntPtr hWriter, EZC_DataFlags dwDataFlags); 

		/// <summary>
		/// No range check happens on this side; any int, including negatives, reaches the native
		/// code as given.
		/// </summary>
		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte EZCWriterSetCompression(System.IntPtr hWriter, int nCompressionLevel); 

		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int EZCWriterGetCompression(System.IntPtr hWriter); 

		/// <summary>
		/// fEnable is a byte rather than a bool, so exactly one byte is sent. A .NET bool would by
		/// default be marshalled as a 4-byte Win32 BOOL.
		/// </summary>
		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte EZCWriterSetEncryption(System.IntPtr hWriter, byte fEnable); 

		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte EZCWriterGetEncryption(System.IntPtr hWriter); 

		/// <summary>
		/// A null String is marshalled as a null pointer, and a non-null one as a temporary UTF-16
		/// copy that exists only for the duration of the call.
		/// </summary>
		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte EZCWriterSetEncryptionPwd(System.IntPtr hWriter, String pszPassword); 

		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int EZCWriterGetNumberOfObjects(System.IntPtr hWriter); 

		/// <summary>
		/// The flags combine with the command-line text only on the native side; nothing here
		/// validates either value.
		/// </summary>
		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte EZCWriterAddCommandLine(System.IntPtr hWriter, String pszCommandLine, EZC_CmdFlags dwCmdLineFlags); 

		/// <summary>
		/// Both paths go over as wide strings; unlike EZCWriterAddFile2, the content comes from
		/// pszLocalPath and not from a managed buffer.
		/// </summary>
		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte EZCWriterAddFile(System.IntPtr hWriter, String pszLocalPath, String pszRemotePath, EZC_FileFlags dwFileFlags); 

		/// <summary>
		/// pBuffer is passed as a pointer to the array's data, and nSize is the only length the
		/// native side receives, so nSize must not exceed pBuffer.Length. For example, a 100-byte
		/// array with nSize 100 is fine.
		/// </summary>
		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte EZCWriterAddFile2(System.IntPtr hWriter, byte[] pBuffer, int nSize, String pszRemotePath, EZC_FileFlags dwFileFlags); 

		/// <summary>
		/// Takes a path where EZCWriterAddEasyXmlText takes the XML text itself; the remaining
		/// arguments match. fSimplify is a single byte, as with fEnable.
		/// </summary>
		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte EZCWriterAddEasyXml(System.IntPtr hWriter, String pszLocalPath, String pszRemotePath, EZC_EasyXmlFlags dwEasyXmlFlags, byte fSimplify); 

		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte EZCWriterAddEasyXmlText(System.IntPtr hWriter, String pXmlText, String pszRemotePath, EZC_EasyXmlFlags dwEasyXmlFlags, byte fSimplify); 

		/// <summary>
		/// nCompLevel and nObjects are passed through unchecked.
		/// </summary>
		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte EZCWriterAddCompression(System.IntPtr hWriter, int nCompLevel, int nObjects); 

		/// <summary>
		/// szPassword is marshalled the same way as in EZCWriterSetEncryptionPwd, and nObjects is
		/// passed through unchecked.
		/// </summary>
		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte EZCWriterAddEncryption(System.IntPtr hWriter, String szPassword, int nObjects); 

		/// <summary>
		/// nBodySize is the only length the native side sees for pBody, so it must stay within
		/// pBody.Length.
		/// </summary>
		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte EZCWriterAddObject(System.IntPtr hWriter, int ObjID, int ObjVer, byte[] pBody, int nBodySize);

        [DllImport("EZConfigW32.DLL", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern byte EZCWriterSaveDataMsg(System.IntPtr hWriter, String pszFilename);

        [DllImport("EZConfigW32.DLL", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int EZCWriterGetId(System.IntPtr hWriter); 

		/// <summary>
		/// The writer also receives an id at EZCWriterOpen; this call passes a new int for the same
		/// handle.
		/// </summary>
		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte EZCWriterSetId(System.IntPtr hWriter, int nId); 

		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern EZC_BarcodeFlags EZCWriterGetBarcodeFlags(System.IntPtr hWriter); 

		/// <summary>
		/// Takes the same flag type that EZCWriterOpen takes at creation and that
		/// EZCWriterGetBarcodeFlags returns.
		/// </summary>
		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte EZCWriterSetBarcodeFlags(System.IntPtr hWriter, EZC_BarcodeFlags dwBarcodeFlags);

		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int EZCWriterGetNumberOfBarcodes(System.IntPtr hWriter); 

		/// <summary>
		/// The count is an int passed through unchecked, and EZCWriterGetForcedNumberOfBarcodes
		/// reads it back.
		/// </summary>
		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte EZCWriterSetForcedNumberOfBarcodes(System.IntPtr hWriter, int nNumberOfBarcodes); 

		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int EZCWriterGetForcedNumberOfBarcodes(System.IntPtr hWriter); 

		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int EZCWriterGetMaxBarcodeSize(System.IntPtr hWriter); 

		/// <summary>
		/// nMaxSize is passed through as given. The lower and upper bound getters below take only
		/// the handle.
		/// </summary>
		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte EZCWriterSetMaxBarcodeSize(System.IntPtr hWriter, int nMaxSize); 

		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int EZCWriterGetBarcodeSize_LowerBound(System.IntPtr hWriter); 

		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int EZCWriterGetBarcodeSize_UpperBound(System.IntPtr hWriter); 

		/// <summary>
		/// nIndex is not checked on this side; what happens with an out-of-range index is up to the
		/// native code.
		/// </summary>
		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int EZCWriterGetBarcodeSize(System.IntPtr hWriter, int nIndex); 

		/// <summary>
		/// pbData is [Out], so the native side's writes to the caller-allocated array are kept.
		/// nSize is passed by reference, so the native side receives the caller's value and any
		/// value it writes back is visible after the call.
		/// </summary>
		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte EZCWriterGetBarcode(System.IntPtr hWriter, int nIndex, [Out] byte[] pbData, ref int nSize); 

		/// <summary>
		/// Writes through a filename instead of a managed buffer, using the same nIndex as
		/// EZCWriterGetBarcode.
		/// </summary>
		[DllImport("EZConfigW32.DLL", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte EZCWriterSaveBarcode(System.IntPtr hWriter, int nIndex, String pszFilename); 

		/* Constructors */
		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern IntPtr EZCReaderOpen(); 

		/// <summary>
		/// Returns void, like EZCWriterClose, so a failed close is not reported.
		/// </summary>
		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern void EZCReaderClose(System.IntPtr hReader);

		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte EZCReaderClear(System.IntPtr hReader);

		/// <summary>
		/// Clears what EZCReaderAddPassword adds, and takes only the reader handle.
		/// </summary>
		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte EZCReaderClearPasswords(System.IntPtr hReader);

		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int EZCReaderGetLastErr(System.IntPtr hReader);

		/// <summary>
		/// Returns a raw IntPtr for the same reason as EZCWriterGetLastErrDesc, so the caller
		/// converts it and the marshaller frees nothing.
		/// </summary>
		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern IntPtr EZCReaderGetLastErrDesc(System.IntPtr hReader); 

		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int EZCReaderGetVersion(System.IntPtr hReader); 

		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern EZC_DataFlags EZCReaderGetDataFlags(System.IntPtr hReader); 

		/// <summary>
		/// pbData is an unmanaged pointer with no accompanying size. The caller must keep that
		/// memory valid and unmoved for the call, for example by pinning it or allocating it with
		/// Marshal.AllocHGlobal.
		/// </summary>
		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern EZC_DataFlags EZCReaderGetDataFlags2(System.IntPtr hReader, IntPtr pbData);

		/// <summary>
		/// Each call passes one password as a UTF-16 string.
		/// </summary>
		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte EZCReaderAddPassword(System.IntPtr hReader, String pszPassword); 

		/// <summary>
		/// The three out parameters return two ints and a flag value from one call. They hold
		/// whatever the native side writes; nothing here computes them.
		/// </summary>
		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte EZCReaderProcessBarcodes(System.IntPtr hReader, EZC_ExecFlags dwExecutionFlags, out int nGoodDecrypts, out int nBadDecrypts, out EZC_DataFlags dwDataFlags); 

		/// <summary>
		/// Returns the same three outputs as EZCReaderProcessBarcodes but takes its input from
		/// pszFilename.
		/// </summary>
		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte EZCReaderProcessMessageFile(System.IntPtr hReader, String pszFilename, EZC_ExecFlags dwExecutionFlags, out int nGoodDecrypts, out int nBadDecrypts, out EZC_DataFlags dwDataFlags); 

		/// <summary>
		/// pbData is a raw pointer, so the caller must supply unmanaged or pinned memory of at
		/// least nDataSize bytes. For example, memory from Marshal.AllocHGlobal(512) with nDataSize
		/// 512 must be freed by the caller after the call returns.
		/// </summary>
		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte EZCReaderExecuteMessage(System.IntPtr hReader, System.IntPtr pbData, int nDataSize, EZC_ExecFlags dwExecutionFlags, out int nGoodDecrypts, out int nBadDecrypts, out EZC_DataFlags dwDataFlags); 

		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte EZCReaderSaveDataMessage(System.IntPtr hReader, String pszFilename); 

		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int EZCReaderGetReturnCode(System.IntPtr hReader); 

		/// <summary>
		/// ObjInfo is passed by reference, so the native side fills the caller's struct in place.
		/// </summary>
		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte EZCReaderGetLastObjectInfo(System.IntPtr hReader, ref ObjectInfo ObjInfo); 

		/// <summary>
		/// Returns an int, unlike the byte returned by most other calls. nMessageSize must stay
		/// within pbBarcodeMessage.Length.
		/// </summary>
		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int EZCReaderAddBarcode(System.IntPtr hReader, byte[] pbBarcodeMessage, int nMessageSize); 

		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int EZCReaderGetNumberOfBarcodes(System.IntPtr hReader); 

		/// <summary>
		/// Takes a per-barcode index with no range check on this side.
		/// </summary>
		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte EZCReaderGetBarcodeStatus(System.IntPtr hReader, int nIndex); 

		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int EZCReaderGetNumberOfRemaining(System.IntPtr hReader); 

		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int EZCReaderGetId(System.IntPtr hReader); 

		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern EZC_BarcodeFlags EZCReaderGetLastBarcodeFlags(System.IntPtr hReader); 

		/// <summary>
		/// Takes no arguments, unlike EZCWriterOpen, so no settings are fixed when the handle is
		/// created.
		/// </summary>
		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern IntPtr BCBitEncoderOpen(); 

		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern void BCBitEncoderClose(IntPtr hBCBitEncoder); 

		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte BCBitEncoderClear(IntPtr hBCBitEncoder); 
		   
		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int BCBitEncoderGetLastErr(IntPtr hBCBitEncoder); 

		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern IntPtr BCBitEncoderGetLastErrDesc(IntPtr hBCBitEncoder); 

		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int BCBitEncoderGetVersion(IntPtr hBCBitEncoder); 

		/// <summary>
		/// Takes both a bit encoder handle and a writer handle, which links the writer group to the
		/// encoder group; nBCIndex is passed through unchecked.
		/// </summary>
		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte BCBitEncoderLoadFromEZConfig(IntPtr hBCBitEncoder, IntPtr hEZWriter, int nBCIndex); 

		/// <summary>
		/// nSize must not exceed pbData.Length, because the native side reads that many bytes from
		/// the array pointer.
		/// </summary>
		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte BCBitEncoderLoadFromBuffer(IntPtr hBCBitEncoder, byte[] pbData, int nSize); 

		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte BCBitEncoderLoadFromFile(IntPtr hBCBitEncoder, String pszFilename); 

		/// <summary>
		/// The height, width, bytes-per-row and bit-depth getters return the same four quantities
		/// that BCImgEncoderLoadFromBuffer takes alongside a bit map.
		/// </summary>
		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int BCBitEncoderGetHeight(IntPtr hBCBitEncoder); 

		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int BCBitEncoderGetWidth(IntPtr hBCBitEncoder); 

		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int BCBitEncoderGetBytesPerRow(IntPtr hBCBitEncoder); 

		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int BCBitEncoderGetBitDepth(IntPtr hBCBitEncoder); 

		/// <summary>
		/// All four parameters are plain ints passed through unchecked.
		/// </summary>
		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte BCBitEncoderEncodeAztec(IntPtr hBCBitEncoder, int flags, int ecp, int menu, int rvideo); 

		/// <summary>
		/// The enum is marshalled as its underlying integer, and nScale and nUcut pass through as
		/// given.
		/// </summary>
		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte BCBitEncoderUndercut(IntPtr hBCBitEncoder, int nScale, int nUcut, BCE_UnderCut uCutType); 

		/// <summary>
		/// Follows the same pattern as EZCWriterGetBarcode: a caller-allocated [Out] array, plus a
		/// size passed by reference that the native side can overwrite.
		/// </summary>
		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte BCBitEncoderGetBits(IntPtr hBCBitEncoder, [Out] byte[] pBuffer, ref int nSize); 

		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte BCBitEncoderSaveBits(IntPtr hBCBitEncoder, String pszFilename); 

		/// <summary>
		/// Takes no arguments. An image encoder is filled either from a bit encoder handle or from
		/// a raw bit buffer.
		/// </summary>
		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern IntPtr BCImgEncoderOpen(); 

		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern void BCImgEncoderClose(IntPtr hBCImgEncoder); 

		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte BCImgEncoderClear(IntPtr hBCImgEncoder); 

		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int BCImgEncoderGetLastErr(IntPtr hBCImgEncoder); 

		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern IntPtr BCImgEncoderGetLastErrDesc(IntPtr hBCImgEncoder); 

		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int BCImgEncoderGetVersion(IntPtr hBCImgEncoder); 

		/// <summary>
		/// Takes a bit encoder handle, which makes it the second link in the writer, bit encoder,
		/// image encoder chain.
		/// </summary>
		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte BCImgEncoderLoadFromBitEncoder(IntPtr hBCImgEncoder, IntPtr hBCBitEncoder); 

		/// <summary>
		/// The width, height, bytes-per-row and bit-depth arguments describe pMapOfBits and mirror
		/// the BCBitEncoder getters. The array length is never passed, so these four values alone
		/// tell the native side how much it may read.
		/// </summary>
		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte BCImgEncoderLoadFromBuffer(IntPtr hBCImgEncoder, byte[] pMapOfBits, int nWidth, int nHeight, int nBytesPerRow, int nBitDepth); 

		/// <summary>
		/// hWnd is a plain IntPtr, so any window handle value is accepted unchecked. fStretch is a
		/// single byte, not a marshalled bool.
		/// </summary>
		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte BCImgEncoderDisplay(IntPtr hBCImgEncoder, IntPtr hWnd, byte fStretch); 

		/// <summary>
		/// hdc and the four ints give a device context and a target rectangle, and none of them is
		/// validated here.
		/// </summary>
		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte BCImgEncoderDisplayInDC(IntPtr hBCImgEncoder, IntPtr hdc, int left, int top, int width, int height); 

		/// <summary>
		/// Returns a native bitmap handle as an IntPtr. BCImgEncoderDeleteDIB takes an IntPtr of
		/// the same kind along with the encoder handle.
		/// </summary>
		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern IntPtr BCImgEncoderCreateDIB(IntPtr hBCImgEncoder, int dpi); 

		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte BCImgEncoderDeleteDIB(IntPtr hBCImgEncoder, IntPtr hBitmap); 

		/// <summary>
		/// dpi is passed through as given, as in BCImgEncoderCreateDIB and BCImgEncoderSaveTiff.
		/// </summary>
		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte BCImgEncoderCopyToClipboard(IntPtr hBCImgEncoder, int dpi); 

		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte BCImgEncoderSaveTiff(IntPtr hBCImgEncoder, int dpi, String pszFilename); 

		/// <summary>
		/// Unlike BCImgEncoderSaveTiff, it takes no dpi argument, only the filename as a wide
		/// string.
		/// </summary>
		[DllImport("EZConfigW32.Dll", SetLastError=true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern byte BCImgEncoderSavePng(IntPtr hBCImgEncoder, String pszFilename); 

	}
}
