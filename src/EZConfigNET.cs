/*
 * Wraps native encoder, writer and reader objects in managed classes that each hold one unmanaged
 * pointer. Each subclass passes the pointer from its native open call to the base constructor,
 * which rejects a zero pointer. Every later call forwards that pointer to a LibWrap function.
 * Calls that return a status byte go through Eval, which turns any value other than 1 into an
 * EZConfigException built from the native object's last error number and text. Dispose or a
 * finalizer closes the native object once and zeroes the pointer. BCBitEncoder loads from an
 * EZWriter's pointer, and BCImgEncoder from a BCBitEncoder's.
 */
#region using

using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

#endregion

namespace LANLETIX.DataCollection.EZConfig
{
    /// <summary>
    /// Shared base that owns one unmanaged object pointer and supplies error translation and
    /// disposal; subclasses supply the native close, error and version calls.
    /// </summary>
    public abstract class EZConfigBase : IDisposable
    {
        /// <summary>
        /// Set after the first Dispose pass so that later calls, including a second finalizer run,
        /// do nothing.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// Handle to the native object; stays zero if construction fails and is reset to zero after
        /// Close, so GetUnmanagedClassPtr returns zero once the wrapper is disposed.
        /// </summary>
        protected IntPtr pClass = IntPtr.Zero;
        /// <summary>
        /// Prefix for exception sources, e.g. "EZWriter" gives "EZWriter:Clear".
        /// </summary>
        protected string Subclass_name;

        /// <summary>
        /// The open call in the subclass initializer runs before this body, so a zero result throws
        /// here and pClass stays zero, so a later finalizer run skips Close.
        /// </summary>
        public EZConfigBase(string name, IntPtr pUnmanagedClass)
        {
            if (pUnmanagedClass == IntPtr.Zero)
            {
                throw new Exception(String.Format("{0}: Failed to create unmanaged object", name));
            }
            Subclass_name = name;
            pClass = pUnmanagedClass;
        }

        ~EZConfigBase()
        {
            Dispose(false);
        }

        /// <summary>
        /// Native flags use 1 for true and 0 for false.
        /// </summary>
        protected byte BoolToByte(bool b)
        {
            return (byte)(b ? 1 : 0);
        }

        /// <summary>
        /// Any nonzero byte counts as true, so 2 or 255 also give true.
        /// </summary>
        protected bool ByteToBool(byte b)
        {
            return (b != 0) ? true : false;
        }

        /// <summary>
        /// Native status convention: exactly 1 means success; 0 or any other value throws.
        /// </summary>
        protected void Eval(byte res)
        {
            if (res == 1)
            {
                return;
            }

            // Frame 1 is the wrapper method that called Eval, so a failed BCImgEncoder.SavePng
            // reports "BCImgEncoder:SavePng" as the exception source.
            StackFrame callStack = new StackFrame(1);

            // The error number and description are read from the native object now, before
            // anything else can overwrite its last-error state.
            EZConfigException ex = new EZConfigException(LastErrDesc, LastErr, Subclass_name + ":" + callStack.GetMethod().Name);

            throw ex;
        }

        public virtual void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// disposing is true from Dispose() and false from a finalizer; in both cases the native
        /// object is closed while pClass is nonzero.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (pClass != IntPtr.Zero)
                {
                    // Close must run while pClass is still valid; zeroing afterwards stops a
                    // second Close on the same handle.
                    Close();
                    pClass = IntPtr.Zero;
                }

                if (disposing)
                {
                    // Only the explicit path suppresses finalization, since the native object is
                    // already closed.
                    GC.SuppressFinalize(this);
                }
            }
            this.disposed = true;
        }

        abstract protected void Close();

        abstract protected int GetErrNum();

        public int LastErr 
        {
            get 
            {
                return GetErrNum();
            }
        }

        abstract protected IntPtr GetErrDescPtr();

        public string LastErrDesc 
        {
            get 
            {
                // PtrToStringUni reads a null-terminated UTF-16 string and returns null for a zero
                // pointer.
                string desc = Marshal.PtrToStringUni(GetErrDescPtr());
                return desc;
            }
        }

        abstract public int GetVersion();

        /// <summary>
        /// Lets another wrapper pass this native object straight to a LibWrap call, as the Load
        /// overloads below do.
        /// </summary>
        public IntPtr GetUnmanagedClassPtr()
        {
            return pClass;
        }
    }

    /// <summary>
    /// Wraps a native bit encoder; its bitmap is filled by one of the Load overloads or EncodeAztec
    /// and read back through GetBits, SaveBits and the size properties.
    /// </summary>
    public class BCBitEncoder : EZConfigBase
    {
        public BCBitEncoder()
            : base("BCBitEncoder", LibWrap.BCBitEncoderOpen())
        {
        }

        /// <summary>
        /// Runs before the base finalizer; both call Dispose(false), and the disposed flag makes
        /// the second call a no-op.
        /// </summary>
        ~BCBitEncoder()
        {
            Dispose(false);
        }

        protected override void Close()
        {
            LibWrap.BCBitEncoderClose(pClass);
        }

        protected override int GetErrNum()
        {
            return LibWrap.BCBitEncoderGetLastErr(pClass);
        }

        protected override IntPtr GetErrDescPtr()
        {
            return LibWrap.BCBitEncoderGetLastErrDesc(pClass);
        }

        public void Clear()
        {
            Eval(LibWrap.BCBitEncoderClear(pClass));
        }

        public override int GetVersion()
        {
            return LibWrap.BCBitEncoderGetVersion(pClass);
        }

        /// <summary>
        /// Reads from the writer's native object by pointer, so ezw must not be disposed yet;
        /// nBCIndex is passed unchanged.
        /// </summary>
        public void Load(EZWriter ezw, int nBCIndex)
        {
            Eval(LibWrap.BCBitEncoderLoadFromEZConfig(pClass, ezw.GetUnmanagedClassPtr(), nBCIndex));
        }

        public void Load(byte[] Buffer)
        {
            // The array's length is passed as the size; a null Buffer throws
            // NullReferenceException before the native call.
            Eval(LibWrap.BCBitEncoderLoadFromBuffer(pClass, Buffer, Buffer.GetLength(0)));
        }

        public void Load(string Filename)
        {
            Eval(LibWrap.BCBitEncoderLoadFromFile(pClass, Filename));
        }

        public void EncodeAztec(BCE_AztecParams azp)
        {
            // The four fields of azp are passed as separate native arguments.
            Eval(LibWrap.BCBitEncoderEncodeAztec(pClass, azp.flags, azp.ecp, azp.menu, azp.rvideo));
        }

        public void Undercut(int nScale, int nUcut, BCE_UnderCut uCutType)
        {
            Eval(LibWrap.BCBitEncoderUndercut(pClass, nScale, nUcut, uCutType));
        }

        /// <summary>
        /// Two-call size query: the first call passes a null array with size 0, and the size
        /// written back through ref decides the array allocated for the second call.
        /// </summary>
        public void GetBits(out byte []Buffer)
        {
            Buffer = null;

            int bufSize = 0;

            Eval(LibWrap.BCBitEncoderGetBits(pClass, Buffer, ref bufSize));

            // If the first call reports 0 bytes, the second call gets an empty array.
            Buffer = new byte[bufSize];

            Eval(LibWrap.BCBitEncoderGetBits(pClass, Buffer, ref bufSize));
        }

        public void SaveBits(string Filename)
        {
            Eval(LibWrap.BCBitEncoderSaveBits(pClass, Filename));
        }

        /// <summary>
        /// This and the other size properties return the native value directly, without Eval, so no
        /// error check happens.
        /// </summary>
        public int Height
        {
            get
            {
                return LibWrap.BCBitEncoderGetHeight(pClass);
            }
        }

        public int Width
        {
            get
            {
                return LibWrap.BCBitEncoderGetWidth(pClass);
            }
        }

        public int BytesPerRow
        {
            get
            {
                return LibWrap.BCBitEncoderGetBytesPerRow(pClass);
            }
        }

        public int BitDepth
        {
            get
            {
                return LibWrap.BCBitEncoderGetBitDepth(pClass);
            }
        }

    }

    /// <summary>
    /// Wraps a native image encoder that takes a bitmap, either raw or from a BCBitEncoder, and
    /// renders it to a window, device context, DIB, clipboard or file.
    /// </summary>
    public class BCImgEncoder : EZConfigBase
    {
        public BCImgEncoder() : base("BCImgEncoder", LibWrap.BCImgEncoderOpen())
        {
        }

        ~BCImgEncoder()
        {
            Dispose(false);
        }

        protected override void Close()
        {
            LibWrap.BCImgEncoderClose(pClass);
        }

        protected override int GetErrNum()
        {
            return LibWrap.BCImgEncoderGetLastErr(pClass);
        }

        protected override IntPtr GetErrDescPtr()
        {
            return LibWrap.BCImgEncoderGetLastErrDesc(pClass);
        }

        public void Clear()
        {
            Eval(LibWrap.BCImgEncoderClear(pClass));
        }

        public override int GetVersion()
        {
            return LibWrap.BCImgEncoderGetVersion(pClass);
        }

        /// <summary>
        /// Width, height, bytes per row and bit depth describe MapOfBits, matching the shape
        /// reported by BCBitEncoder's properties.
        /// </summary>
        public void Load(byte []MapOfBits, int nWidth, int nHeight, int nBytesPerRow, int nBitDepth)
        {
            Eval(LibWrap.BCImgEncoderLoadFromBuffer(pClass, MapOfBits, nWidth, nHeight, nBytesPerRow, nBitDepth));
        }

        /// <summary>
        /// Hands the bit encoder's native pointer over directly instead of copying its bits through
        /// GetBits.
        /// </summary>
        public void Load(BCBitEncoder bitEnc)
        {
            Eval(LibWrap.BCImgEncoderLoadFromBitEncoder(pClass, bitEnc.GetUnmanagedClassPtr()));
        }

        public void Display(IntPtr hWnd, bool fStretch)
        {
            Eval(LibWrap.BCImgEncoderDisplay(pClass, hWnd, BoolToByte(fStretch)));
        }

        public void Display(IntPtr hDC, int left, int top, int width, int height)
        {
            Eval(LibWrap.BCImgEncoderDisplayInDC(pClass, hDC, left, top, width, height));
        }

        public IntPtr CreateDIB(int dpi)
        {
            // This call returns a handle instead of a status byte, so success is judged by the
            // handle being nonzero.
            IntPtr hBitmap = LibWrap.BCImgEncoderCreateDIB(pClass, dpi);

            if (hBitmap == IntPtr.Zero)
            {
                // Eval(0) always throws, using the native object's current error number and text.
                Eval(0);
            }

            return hBitmap;
        }

        /// <summary>
        /// Takes a bitmap handle such as one returned by CreateDIB, through the same native object.
        /// </summary>
        public void DeleteDIB(IntPtr hBitmap)
        {
            Eval(LibWrap.BCImgEncoderDeleteDIB(pClass, hBitmap));
        }

        public void CopyToClipboard(int dpi)
        {
            Eval(LibWrap.BCImgEncoderCopyToClipboard(pClass, dpi));
        }

        public void SaveTiff(int dpi, string Filename)
        {
            Eval(LibWrap.BCImgEncoderSaveTiff(pClass, dpi, Filename));
        }

        public void SavePng(string Filename)
        {
            Eval(LibWrap.BCImgEncoderSavePng(pClass, Filename));
        }

    }
    /// <summary>
    /// Wraps a native writer that collects command lines, files, XML and objects, with optional
    /// compression and encryption, and splits the data into barcodes read by index.
    /// </summary>
    public class EZWriter : EZConfigBase
    {
        /// <summary>
        /// Defaults used by the shorter constructors: no data flags, BEEP barcode flags and id 0.
        /// </summary>
        private const EZC_DataFlags   Default_DataFlags    = EZC_DataFlags.NONE;
        private const EZC_BarcodeFlags Default_BarcodeFlags = EZC_BarcodeFlags.BEEP;
        private const int             Default_Id = 0;

        /// <summary>
        /// Each shorter overload fills its missing arguments with the defaults and chains to the
        /// three-argument constructor.
        /// </summary>
        public EZWriter() : this(Default_DataFlags, Default_BarcodeFlags, Default_Id) 
        {
        }

        public EZWriter(EZC_DataFlags DataFlags) : this(DataFlags, Default_BarcodeFlags, Default_Id)
        {
        }

        public EZWriter(EZC_DataFlags DataFlags, EZC_BarcodeFlags BarcodeFlags) : this(DataFlags, BarcodeFlags, Default_Id)
        {
        }

        public EZWriter(EZC_DataFlags DataFlags, EZC_BarcodeFlags BarcodeFlags, int Id) : 
            base("EZWriter", LibWrap.EZCWriterOpen(DataFlags, BarcodeFlags, Id))
        {    
        }

        ~EZWriter()
        {
            Dispose(false);
        }

        protected override void Close()
        {
            LibWrap.EZCWriterClose(pClass);
        }

        protected override int GetErrNum()
        {
            return LibWrap.EZCWriterGetLastErr(pClass);
        }

        protected override IntPtr GetErrDescPtr()
        {
            return LibWrap.EZCWriterGetLastErrDesc(pClass);
        }

        public void Clear()
        {
            Eval(LibWrap.EZCWriterClear(pClass));
        }

        public override int GetVersion()
        {
            return LibWrap.EZCWriterGetVersion(pClass);
        }

        public void AddCommandLine(string CommandLine, EZC_CmdFlags dwCmdFlags)
        {
            Eval(LibWrap.EZCWriterAddCommandLine(pClass, CommandLine, dwCmdFlags));
        }

        public void AddFile(string LocalPath, string RemotePath, EZC_FileFlags dwFileFlags)
        {
            Eval(LibWrap.EZCWriterAddFile(pClass, LocalPath, RemotePath, dwFileFlags));
        }

        public void AddFile(byte[] Buffer, string RemotePath, EZC_FileFlags dwFileFlags)
        {
            // Buffer-based variant: the array length is sent as the data size, so a null Buffer
            // throws before the native call.
            Eval(LibWrap.EZCWriterAddFile2(pClass, Buffer, Buffer.GetLength(0), RemotePath, dwFileFlags));
        }
                                
        public void AddEasyXml(string LocalPath, string RemotePath, EZC_EasyXmlFlags dwEasyXmlFlags, bool fSimplify)
        {
            // fSimplify crosses as 1 or 0 through BoolToByte.
            Eval(LibWrap.EZCWriterAddEasyXml(pClass, LocalPath, RemotePath, dwEasyXmlFlags, BoolToByte(fSimplify)));
        }

        public void AddEasyXmlText(string XmlText, string RemotePath, EZC_EasyXmlFlags dwEasyXmlFlags, bool fSimplify)
        {
            Eval(LibWrap.EZCWriterAddEasyXmlText(pClass, XmlText, RemotePath, dwEasyXmlFlags, BoolToByte(fSimplify)));
        }

        public void AddObject(byte ObjId, byte ObjVer, byte[] Buffer)
        {
            Eval(LibWrap.EZCWriterAddObject(pClass, ObjId, ObjVer, Buffer, Buffer.GetLength(0)));
        }

        /// <summary>
        /// nCompLevel and nObjects are passed to the native call unchanged.
        /// </summary>
        public void AddCompression(int nCompLevel, int nObjects)
        {
            Eval(LibWrap.EZCWriterAddCompression(pClass, nCompLevel, nObjects));
        }

        public void AddEncryption(string Password, int nObjects)
        {
            Eval(LibWrap.EZCWriterAddEncryption(pClass, Password, nObjects));
        }

        public void SaveDataMsg(string Filename)
        {
            Eval(LibWrap.EZCWriterSaveDataMsg(pClass, Filename));
        }

        /// <summary>
        /// Returned directly without Eval, like the other getters below; only setters and methods
        /// check status.
        /// </summary>
        public int DataSize
        {
            get
            {
                return LibWrap.EZCWriterGetDataSize(pClass);
            }
        }

        public EZC_DataFlags DataFlags
        {
            get
            {
                return LibWrap.EZCWriterGetDataFlags(pClass);
            }
            set
            {
                Eval(LibWrap.EZCWriterSetDataFlags(pClass, value));
            }
        }

        public int Compression
        {
            get
            {
                return LibWrap.EZCWriterGetCompression(pClass);
            }
            set
            {
                Eval(LibWrap.EZCWriterSetCompression(pClass, value));
            }
        }

        public bool Encryption
        {
            get
            {
                return ByteToBool(LibWrap.EZCWriterGetEncryption(pClass));
            }
            set
            {
                Eval(LibWrap.EZCWriterSetEncryption(pClass, BoolToByte(value)));
            }
        }

        /// <summary>
        /// Write-only: a getter is not provided, so the password cannot be read back.
        /// </summary>
        public string EncryptionPwd
        {
            set
            {
                Eval(LibWrap.EZCWriterSetEncryptionPwd(pClass, value));
            }
        }

        public int NumberOfObjects
        {
            get
            {
                return LibWrap.EZCWriterGetNumberOfObjects(pClass);
            }
        }

        /// <summary>
        /// Same two-call pattern as BCBitEncoder.GetBits: a size query with a null array, then a
        /// fill into an array of the reported size.
        /// </summary>
        public void GetBarcode(int nIndex, out byte []Buffer)
        {
            Buffer = null;

            int bufSize = 0;

            Eval(LibWrap.EZCWriterGetBarcode(pClass, nIndex, Buffer, ref bufSize));

            Buffer = new byte[bufSize];

            Eval(LibWrap.EZCWriterGetBarcode(pClass, nIndex, Buffer, ref bufSize));
        }

        public void SaveBarcode(int nIndex, string Filename)
        {
            Eval(LibWrap.EZCWriterSaveBarcode(pClass, nIndex, Filename));
        }

        /// <summary>
        /// Returns the native value as is, without an Eval check.
        /// </summary>
        public int GetBarcodeSize(int nIndex)
        {
            return LibWrap.EZCWriterGetBarcodeSize(pClass, nIndex);
        }

        public int Id
        {
            get
            {
                return LibWrap.EZCWriterGetId(pClass);
            }
            set
            {
                Eval(LibWrap.EZCWriterSetId(pClass, value));
            }
        }

        public EZC_BarcodeFlags BarcodeFlags
        {
            get
            {
                return LibWrap.EZCWriterGetBarcodeFlags(pClass);
            }
            set
            {
                Eval(LibWrap.EZCWriterSetBarcodeFlags(pClass, value));
            }
        }

        public int NumberOfBarcodes
        {
            get
            {
                return LibWrap.EZCWriterGetNumberOfBarcodes(pClass);
            }
        }

        public int ForcedNumberOfBarcodes
        {
            get
            {
                return LibWrap.EZCWriterGetForcedNumberOfBarcodes(pClass);
            }
            set
            {
                Eval(LibWrap.EZCWriterSetForcedNumberOfBarcodes(pClass, value));
            }
        }

        public int MaxBarcodeSize
        {
            get
            {
                return LibWrap.EZCWriterGetMaxBarcodeSize(pClass);
            }
            set
            {
                Eval(LibWrap.EZCWriterSetMaxBarcodeSize(pClass, value));
            }
        }
       
        public int BarcodeSize_UpperBound
        {
            get
            {
                return LibWrap.EZCWriterGetBarcodeSize_UpperBound(pClass);
            }
        }

        public int BarcodeSize_LowerBound
        {
            get
            {
                return LibWrap.EZCWriterGetBarcodeSize_LowerBound(pClass);
            }
        }
    }

    /// <summary>
    /// Wraps a native reader: barcodes are added one at a time or a message is given whole,
    /// passwords are registered, and the Process or Execute calls report decrypt counts and data
    /// flags.
    /// </summary>
    public class EZReader : EZConfigBase
    {
        public EZReader() : base("EZReader", LibWrap.EZCReaderOpen())
        {
        }

        ~EZReader()
        {
            Dispose(false);
        }

        protected override void Close()
        {
            LibWrap.EZCReaderClose(pClass);
        }

        protected override int GetErrNum()
        {
            return LibWrap.EZCReaderGetLastErr(pClass);
        }

        protected override IntPtr GetErrDescPtr()
        {
            return LibWrap.EZCReaderGetLastErrDesc(pClass);
        }

        public void Clear()
        {
            Eval(LibWrap.EZCReaderClear(pClass));
        }

        /// <summary>
        /// Removes passwords registered through AddPassword.
        /// </summary>
        public void ClearPasswords()
        {
            Eval(LibWrap.EZCReaderClearPasswords(pClass));
        }

        public override int GetVersion()
        {
            return LibWrap.EZCReaderGetVersion(pClass);
        }

        public void AddPassword(string Password)
        {
            Eval(LibWrap.EZCReaderAddPassword(pClass, Password));
        }

        /// <summary>
        /// The three out values come from the native call; if it fails, Eval throws and the caller
        /// never uses them.
        /// </summary>
        public void ProcessBarcodes(EZC_ExecFlags dwExecutionFlags, out int nGoodDecrypts, out int nBadDecrypts, out EZC_DataFlags dwDataFlags)
        {
            Eval(LibWrap.EZCReaderProcessBarcodes(pClass, dwExecutionFlags, out nGoodDecrypts, out nBadDecrypts, out dwDataFlags));
        }

        public void ProcessMessageFile(string Filename, EZC_ExecFlags dwExecutionFlags, out int nGoodDecrypts, out int nBadDecrypts, out EZC_DataFlags dwDataFlags)
        {
            Eval(LibWrap.EZCReaderProcessMessageFile(pClass, Filename, dwExecutionFlags, out nGoodDecrypts, out nBadDecrypts, out dwDataFlags));
        }

        /// <summary>
        /// pbData is a raw pointer passed unchanged with DataSize; the caller must keep that memory
        /// valid for the whole call.
        /// </summary>
        public void ExecuteMessage(IntPtr pbData, int DataSize, EZC_ExecFlags dwExecutionFlags, out int nGoodDecrypts, out int nBadDecrypts, out EZC_DataFlags dwDataFlags)
        {
            Eval(LibWrap.EZCReaderExecuteMessage(pClass, pbData, DataSize, dwExecutionFlags, out nGoodDecrypts, out nBadDecrypts, out dwDataFlags));
        }

        public void SaveDataMessage(string Filename)
        {
            Eval(LibWrap.EZCReaderSaveDataMessage(pClass, Filename));
        }

        /// <summary>
        /// objInfo is passed by reference so the native call fills the caller's struct in place.
        /// </summary>
        public void GetLastObjectInfo(ref ObjectInfo objInfo)
        {
            Eval(LibWrap.EZCReaderGetLastObjectInfo(pClass, ref objInfo));
        }

        public EZC_DataFlags DataFlags
        {
            get
            {
                return LibWrap.EZCReaderGetDataFlags(pClass);
            }
        }

        public int ReturnCode
        {
            get
            {
                return LibWrap.EZCReaderGetReturnCode(pClass);
            }
        }

        /// <summary>
        /// The native call returns an index instead of a status byte, and a negative value marks
        /// failure.
        /// </summary>
        public int AddBarcode(byte []BarcodeMessage)
        {
            int nIndex = LibWrap.EZCReaderAddBarcode(pClass, BarcodeMessage, BarcodeMessage.GetLength(0));

            if (nIndex < 0)
            {
                // Eval(0) always throws, using the reader's stored error, so a negative index is
                // never returned.
                Eval(0);
            }

            return nIndex;
        }

        /// <summary>
        /// The native status byte becomes a bool through ByteToBool, with no Eval check, so any
        /// nonzero status reads as true.
        /// </summary>
        public bool GetBarcodeStatus(int nIndex)
        {
            return ByteToBool(LibWrap.EZCReaderGetBarcodeStatus(pClass, nIndex));
        }

        public int NumberOfBarcodes
        {
            get
            {
                return LibWrap.EZCReaderGetNumberOfBarcodes(pClass);
            }
        }

        /// <summary>
        /// Read directly from the native reader without Eval.
        /// </summary>
        public int NumberOfRemaining
        {
            get
            {
                return LibWrap.EZCReaderGetNumberOfRemaining(pClass);
            }
        }

        public int Id
        {
            get
            {
                return LibWrap.EZCReaderGetId(pClass);
            }
        }

        public EZC_BarcodeFlags LastBarcodeFlags
        {
            get
            {
                return LibWrap.EZCReaderGetLastBarcodeFlags(pClass);
            }
        }
    }
}
