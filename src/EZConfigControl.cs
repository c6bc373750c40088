/*
 * Windows Forms control that builds an EZConfig message in an EZWriter, encodes one of its bar
 * codes into an Aztec bit image with BCBitEncoder, and renders or exports that image through
 * BCImgEncoder. Changes do not encode at once. Setters and Add methods only mark the message or
 * the image stale with two flags and request a repaint. Painting, saving and exporting then
 * rebuild lazily through RegenerateBarcode, which always runs RegenerateMessage first.
 * Message-level changes rerun both stages, while image-level ones such as undercut or Aztec
 * parameters rerun only the encoding. When RawData is non-empty, its ASCII bytes replace the
 * writer's message as the encoder input.
 */
using System;
using System.Windows.Forms;
using System.Media;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Drawing.Design;
using System.Text;

namespace LANLETIX.DataCollection.EZConfig
{
    /// <summary>
    /// DefaultProperty chooses the property the property window selects first, and the Designer
    /// attribute attaches the designer that hides the inherited appearance properties.
    /// </summary>
    [
        Description("LANLETIX EZConfig Control"), 
        DefaultProperty("ActiveBarcode"), 
		Designer(typeof(LANLETIX.DataCollection.EZConfig.Design.EZConfigControlDesigner))
    ]

    public class EZConfigControl : System.Windows.Forms.ScrollableControl
    {
        /// <summary>
        /// Pixel gap between the inside of the border and the bar code image, on each side.
        /// </summary>
        const int IMGMARGIN = 2;
        EZWriter ezw;
        /// <summary>
        /// Both stale flags start true, so the first paint or export builds the message and the
        /// image from scratch.
        /// </summary>
        bool regenMessage = true;
        bool regenBarcode = true;

        BCBitEncoder bitEnc;
        BCImgEncoder imgEnc;

		/// <summary>
		/// Empty means the message comes from the writer; any other text replaces the writer's
		/// message.
		/// </summary>
		string _RawData = "";
		/// <summary>
		/// Stored 0-based; the ActiveBarcode property exposes it 1-based.
		/// </summary>
		int _ActiveBarcode;
        BCE_Symbology _Symbology;
        BCE_UnderCut _Undercut;
        BCE_AztecParams _AztecParams;

        Color _BorderColor;
        int _BorderWidth;

        private void InitializeComponent()
        {
            this.Name = "EZConfigControl";

			this.BorderColor = Color.Black;
			this.BorderWidth = 1;
			this.Size = new System.Drawing.Size(100, 100);

			//setup the default values for all parameters
			Reset();
        }

        /// <summary>
        /// Marks the message stale and queues a repaint. Re-encoding is forced too, because
        /// RegenerateMessage sets regenBarcode.
        /// </summary>
        void InvalidateMessage()
		{
			regenMessage = true;
			Invalidate();
		}

		/// <summary>
		/// Marks only the image stale; the message already loaded in the bit encoder is kept.
		/// </summary>
		void InvalidateBarcode()
		{
			regenBarcode = true;
			Invalidate();
		}

		void RegenerateMessage()
		{
			// The flag is cleared before the null checks, so a missing engine is not retried on
			// every paint.
			if (!regenMessage)
				return;
			regenMessage = false;

            if (ezw == null || bitEnc == null)
                return;
			// With no raw data, the writer's active bar code is loaded by its 0-based index.
			// Otherwise the text's ASCII bytes bypass the writer, for example "AB" becomes 0x41
			// 0x42.
			if (_RawData == "")
				bitEnc.Load(ezw, _ActiveBarcode);
			else
			{
				ASCIIEncoding enc = new ASCIIEncoding();
				bitEnc.Load(enc.GetBytes(_RawData));
			}
			// A new message always needs a new image, even if the image flag was already clear.
			regenBarcode = true;
		}

		void RegenerateBarcode()
		{
			// Rebuilding the message first keeps the order message-then-image. The call does
			// nothing when the message is current.
			RegenerateMessage();
			if (!regenBarcode)
				return;
			regenBarcode = false;

			if (bitEnc == null || imgEnc == null)
                return;

			//reencode the image
			bitEnc.EncodeAztec(_AztecParams);

            // Undercut is applied to the encoded bit image before it is handed to the image
            // encoder; NONE skips this step.
            if (_Undercut != BCE_UnderCut.NONE)
                bitEnc.Undercut(5, 1, _Undercut);

            //load the barcode encoder with the new framebit image
            imgEnc.Load(bitEnc);
		}


		public EZConfigControl():base()
        {
            ezw = new EZWriter();
            bitEnc = new BCBitEncoder();
            imgEnc = new BCImgEncoder();

            // The three engines must exist before this call, because Reset writes through the
            // properties into ezw and reads NumberOfBarcodes.
            InitializeComponent();
        }

        /// <summary>
        /// The finalizer passes false, so the engines are left alone and only the base cleanup
        /// runs.
        /// </summary>
        ~EZConfigControl()
        {
            Dispose(false);
        }

        //Sets the control to its default values
        public void Reset()
        {
            // Set first. It passes the range check both for an empty writer and for a writer
            // holding at least one bar code.
            ActiveBarcode = 1;
            UnderCut = BCE_UnderCut.DOTTED;
            Symbology = BCE_Symbology.AZTEC;
            AztecParams = new BCE_AztecParams(0, 0, 0, 0);
			ForcedNumberOfBarcodes = 0;

            //set the default message flags
            Encryption = true;
            Compression = -1;
            BarcodeFlags = EZC_BarcodeFlags.BEEP;
            DataFlags = EZC_DataFlags.NONE;
            Id = 1;
        }

        /// <summary>
        /// Hides the inherited Dispose with new, so calls through an EZConfigControl reference go
        /// straight to Dispose(true).
        /// </summary>
        public new void Dispose()
        {
            Dispose(true);
        }

        protected override void Dispose(bool disposing)
        {
            // The engines are released only on explicit disposal, never during finalization.
            if (disposing)
            {
                this.imgEnc.Dispose();
                this.bitEnc.Dispose();
                this.ezw.Dispose();
                // Finalization is suppressed only after the engines are released, so a disposed
                // control is not finalized again.
                GC.SuppressFinalize(this); 
            }

            base.Dispose(disposing);
        }

        //Notify the control when it gets resized
        protected override void OnResize(System.EventArgs e)
        {
            // Repaints on resize because OnPaint computes the image area from the current width
            // and height.
            base.OnResize(e);
            this.Invalidate();
        }

        //Paints the background
        protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs pevent)
        {
            // The background is always white; BackColor is never read.
            using (SolidBrush hBrush = new SolidBrush(Color.White))
                pevent.Graphics.FillRectangle(hBrush, 0, 0, this.Width, this.Height);
        }

		//Paints the control
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            // Nothing is drawn while the control is hidden or before the image encoder exists.
            if (!(this.Visible))
            {
                return;
            }
            if (imgEnc == null)
            {
                return;
            } 

            //get a pointer to the DC
			IntPtr hdc = IntPtr.Zero;
			// RegenerateBarcode runs inside the try, so an EZConfigException from encoding is
			// shown as text instead of the image.
			try
			{
				RegenerateBarcode();
				hdc = e.Graphics.GetHdc();
				// The image rectangle is inset by border width plus margin on each side. For a
				// 100x100 control with BorderWidth 1, it is drawn at (3,3) with size 94x94.
				imgEnc.Display(hdc, _BorderWidth + IMGMARGIN, _BorderWidth + IMGMARGIN, this.Width - 2 * _BorderWidth - 2 * IMGMARGIN,
                                    this.Height - 2 * _BorderWidth - 2 * IMGMARGIN);
				// The device context must be released before the Graphics is used again. Zeroing
				// hdc stops the catch block from releasing it a second time.
				e.Graphics.ReleaseHdc(hdc);
				hdc = IntPtr.Zero;
			}
			catch(EZConfigException err)
			{
				if (hdc != IntPtr.Zero)
					e.Graphics.ReleaseHdc(hdc);
				// Clears to the window color and writes the error number and message at the top
				// left. Other exception types are not caught here.
				e.Graphics.Clear(SystemColors.Window);
				using (System.Drawing.Font hFont = new System.Drawing.Font("Arial", 8))
				using (SolidBrush hBrush = new SolidBrush(SystemColors.WindowText))
					e.Graphics.DrawString("Error " + err.ErrNum + " encoding bar code (" + err.Message + ")", hFont, hBrush, 0, 0);
			}
            
            // The border is drawn after the image or error text, so it lies on top; a width of 0
            // draws none.
            if (BorderWidth > 0)
            {
                // A pen strokes centred on the rectangle edge, so offsetting by half the width
                // keeps the stroke inside. Width 4 on a 100x100 control gives a rectangle at (2,2)
                // of 96x96.
                using (Pen hPen = new Pen(_BorderColor, _BorderWidth))
                e.Graphics.DrawRectangle(hPen, BorderWidth / 2, BorderWidth / 2, this.Size.Width-BorderWidth, this.Size.Height-BorderWidth);
            }

        }

        /// <summary>
        /// Empties the writer and both encoders and points back at the first bar code. The message
        /// is then rebuilt from the emptied writer unless RawData is set.
        /// </summary>
        public void Clear()
        {
            ezw.Clear();
            bitEnc.Clear();
            imgEnc.Clear();
            _ActiveBarcode = 0;
            InvalidateMessage();
        }

        /// <summary>
        /// Each Add method forwards to the writer and marks the message stale, so the shown bar
        /// code updates on the next paint.
        /// </summary>
        public void AddCommandLine(string CommandLine, EZC_CmdFlags CmdFlags)
        {
            ezw.AddCommandLine(CommandLine, CmdFlags);
			InvalidateMessage();
        }

		public void AddFile(string LocalPath, string RemotePath, EZC_FileFlags FileFlags)
        {
            ezw.AddFile(LocalPath, RemotePath, FileFlags);
			InvalidateMessage();
        }

        public void AddFile(byte[] Buffer, string RemotePath, EZC_FileFlags FileFlags)
        {
            ezw.AddFile(Buffer, RemotePath, FileFlags);
			InvalidateMessage();
        }

        public void AddEasyXml(string LocalPath, string RemotePath, EZC_EasyXmlFlags EasyXmlFlags, bool fSimplify)
        {
            ezw.AddEasyXml(LocalPath, RemotePath, EasyXmlFlags, fSimplify);
			InvalidateMessage();
        }

        public void AddEasyXmlText(string XmlText, string RemotePath, EZC_EasyXmlFlags EasyXmlFlags, bool fSimplify)
        {
            ezw.AddEasyXmlText(XmlText, RemotePath, EasyXmlFlags, fSimplify);
			InvalidateMessage();
        }

        public void AddObject(byte ObjID, byte ObjVer, byte[] Buffer)
        {
            ezw.AddObject(ObjID, ObjVer, Buffer);
			InvalidateMessage();
        }

        public void AddCompression(int nCompLevel, int nObjects)
        {
            ezw.AddCompression(nCompLevel, nObjects);
			InvalidateMessage();
        }

        public void AddEncryption(string Password, int nObjects)
        {
            ezw.AddEncryption(Password, nObjects);
			InvalidateMessage();
        }


		/// <summary>
		/// Saving goes through the writer, not the image encoder, and the stored 0-based active
		/// index selects the bar code.
		/// </summary>
		public void SaveBarcode(string Filename)
		{
			RegenerateMessage();
			ezw.SaveBarcode(_ActiveBarcode, Filename);
		}

		/// <summary>
		/// nIndex reaches the writer unchanged, in the same 0-based form as the stored active
		/// index, not as the 1-based ActiveBarcode value.
		/// </summary>
		public void SaveBarcode(string Filename, int nIndex)
		{
			RegenerateMessage();
			ezw.SaveBarcode(nIndex, Filename);
		}

        public void SaveDataMsg(string Filename)
		{
			RegenerateMessage();
            ezw.SaveDataMsg(Filename);
		}

        /// <summary>
        /// Reads straight from the writer without regenerating anything.
        /// </summary>
        public int GetBarcodeSize(int nIndex)
        {
            return ezw.GetBarcodeSize(nIndex);
        }

		/// <summary>
		/// Loads bytes straight into the bit encoder and marks the image stale. These bytes stay the
		/// message until a later message invalidation reloads from the writer or RawData.
		/// </summary>
		public void LoadBitEncoderData(byte[] buffer)
		{
			bitEnc.Load(buffer);
			_ActiveBarcode = 0;
			// Cancelling any pending message rebuild stops the next paint from replacing these
			// bytes with the writer's or RawData's content.
			regenMessage = false;
			InvalidateBarcode();
		}

		public void LoadBitEncoderData(string Filename)
		{
			bitEnc.Load(Filename);
			_ActiveBarcode = 0;
			regenMessage = false;
			InvalidateBarcode();
		}

		/// <summary>
		/// Rebuilds any stale message or image first, so the bitmap matches the current settings.
		/// </summary>
		public IntPtr CreateDIB(int dpi)
		{
			RegenerateBarcode();
			return imgEnc.CreateDIB(dpi);
		}

		/// <summary>
		/// Only hands the handle back to the image encoder; nothing is regenerated.
		/// </summary>
		public void DeleteDIB(IntPtr hBitmap)
		{
			imgEnc.DeleteDIB(hBitmap);
		}

		public void Display(IntPtr hWnd, bool fStretch)
		{
			RegenerateBarcode();
			imgEnc.Display(hWnd, fStretch);
		}

		/// <summary>
		/// Regenerates first, like the other export methods, then draws into the given device
		/// context.
		/// </summary>
		public void Display(IntPtr hDC, int top, int left, int width, int height)
		{
            RegenerateBarcode();
			imgEnc.Display(hDC, left, top, width, height);
		}

		public void SaveTiff(int dpi, String Filename)
		{
			RegenerateBarcode();
			imgEnc.SaveTiff(dpi, Filename);
		}

		public void SavePng(String Filename)
		{
			RegenerateBarcode();
			imgEnc.SavePng(Filename);
		}

		public void CopyToClipboard(int dpi)
		{
			RegenerateBarcode();
			imgEnc.CopyToClipboard(dpi);
		}


        //EZConfig Control Properties

		[Category("Custom"),
		Description("Size in bytes of the EZConfig message")]
		public int DataSize
		{
			get { return ezw.DataSize; }
		}

		[Category("Custom"),
		DefaultValue(EZC_DataFlags.NONE),
		Description("Data-level flags for the EZConfig message"),
        RefreshProperties(RefreshProperties.Repaint)]
        public EZC_DataFlags DataFlags
		{
			// Writer-level settings like this one change the message itself, so they invalidate
			// the message rather than only the image.
			set
			{
				ezw.DataFlags = value;
				InvalidateMessage();
			}
			get { return ezw.DataFlags; }
		}

		[Category("Custom"),
		DefaultValue(true),
		Description("Sets global encryption for the EZConfig message"),
        RefreshProperties(RefreshProperties.Repaint)]
        public bool Encryption
		{
			set
			{
				ezw.Encryption = value;
				InvalidateMessage();
			}
			get { return ezw.Encryption; }
		}

		[Category("Custom"),
		Description("Sets the encryption password. Set to empty to use internal password"),
        RefreshProperties(RefreshProperties.Repaint)]
        public string EncryptionPwd
		{
			// Write-only: without a getter, the password cannot be read back through the control.
			set
			{
				ezw.EncryptionPwd = value;
				InvalidateMessage();
			}
		}

		[Category("Custom"),
		Description("Sets the raw data to be encoded"),
        RefreshProperties(RefreshProperties.Repaint)]
        public string RawData
		{
			set
			{
				// Any non-empty text makes the next rebuild encode that text instead of the
				// writer's message; setting it back to empty returns to the writer.
				_RawData = value;
				InvalidateMessage();
			}
			get
			{
				return _RawData;
			}
		}

		[Category("Custom"),
		DefaultValue(-1),
		Description("Sets global compression for the EZConfig message. -1=default, 0=none, 9=max"),
        RefreshProperties(RefreshProperties.Repaint)]
        public int Compression
        {
			set
			{
				ezw.Compression = value;
				InvalidateMessage();
			}
			get { return ezw.Compression; }
        }

        [Category("Custom"),
        Description("Current number of objects in the EZConfig message")]
        public int NumberOfObjects
		{
			get { return ezw.NumberOfObjects; }
		}

		[Category("Custom"),
		DefaultValue(1),
		Description("ID for the EZConfig message"),
        RefreshProperties(RefreshProperties.Repaint)]
        public int Id
		{
			set
			{
				ezw.Id = value;
				InvalidateMessage();
			}
			get { return ezw.Id; }
		}

		[Category("Custom"),
		DefaultValue(EZC_BarcodeFlags.BEEP),
		Description("Bar code-level flags for the EZConfig message"),
        RefreshProperties(RefreshProperties.Repaint)]
        public EZC_BarcodeFlags BarcodeFlags
		{
			set
			{
				ezw.BarcodeFlags = value;
				InvalidateMessage();
			}
			get { return ezw.BarcodeFlags; }
		}

        [Category("Custom"),
        Description("Number of bar codes that the EZConfig message currently maps to.")]
        public int NumberOfBarcodes
		{
			get { return ezw.NumberOfBarcodes; }
		}

		[Category("Custom"),
		DefaultValue(0),
        Description("Forces to generate a fixed number of bar codes, by adjusted each bar code size's. Set to 0 to disable"),
        RefreshProperties(RefreshProperties.Repaint)]
		public int ForcedNumberOfBarcodes
		{
			set
			{
				ezw.ForcedNumberOfBarcodes = value;
				InvalidateMessage();
			}
			get { return ezw.ForcedNumberOfBarcodes; }
		}

		[Category("Custom"),
		DefaultValue(1500),
		Description("Maximum number of bytes that a single bar code can contain"),
        RefreshProperties(RefreshProperties.Repaint)]
        public int MaxBarcodeSize
		{
			set
			{
				ezw.MaxBarcodeSize = value;
				InvalidateMessage();
			}
			get { return ezw.MaxBarcodeSize; }
		}

        [Category("Custom"),
        Description("Returns the minimun value for the MaxBarcodeSize property")]
        public int BarcodeSize_LowerBound
		{
            get { return ezw.BarcodeSize_LowerBound; }
		}

        [Category("Custom"),
        Description("Returns the maximum value for the MaxBarcodeSize property")]
        public int BarcodeSize_UpperBound
		{
            get { return ezw.BarcodeSize_UpperBound; }
		}



		[Category("Custom"),
		Description("Height in pixels of the current bar code image")]
		public int ImgHeight
		{
			// The image properties read the bit encoder as it stands, without regenerating. They
			// reflect the last encoding and can lag behind pending changes.
			get { return bitEnc.Height; }
		}

		[Category("Custom"),
		Description("Width in pixels of the current bar code image")]
		public int ImgWidth
		{
			get { return bitEnc.Width; }
		}

		[Category("Custom"),
		Description("BitDepth of the current bar code image")]
		public int ImgBitDepth
		{
			get { return bitEnc.BitDepth; }
		}

		[Category("Custom"),
		DefaultValue(0),
		Description("Indicates the current bar code (1-based). The current bar code gets displayed in the control, and is the one that affected by the control's methods")]
        public int ActiveBarcode
		{
			// The range check uses the writer's current count. With 3 bar codes, values 1 to 3
			// pass and 3 is stored as 2; with none, only 1 is accepted.
			set {
                if (NumberOfBarcodes == 0)
                {
                    if (value != 1)
                        throw new Exception("Bar code number out of range");
                }
                else
                {
                    if (value > NumberOfBarcodes || value < 1)
                        throw new Exception("Bar code number out of range");
                }
                _ActiveBarcode = value - 1;
				InvalidateMessage(); 
			}
			get { return _ActiveBarcode + 1; }
		}

		[Category("Custom"),
		DefaultValue(BCE_UnderCut.DOTTED),
		Description("Undercut mode used for the bar code image generation")]
        public BCE_UnderCut UnderCut
		{
			set { 
				_Undercut = value;
				// Undercut affects only the image stage, so the message is not reloaded.
				InvalidateBarcode(); 
			}
			get { return _Undercut; }
		}

		[Category("Custom"),
		DefaultValue(BCE_Symbology.AZTEC),
		Description("Bar code symbology used to encode the current EZConfig Bar code data"),
        RefreshProperties(RefreshProperties.Repaint)]
        public BCE_Symbology Symbology
		{
			set
			{
			    // Any symbology other than AZTEC is rejected, since RegenerateBarcode always calls
			    // EncodeAztec.
			    if (value != BCE_Symbology.AZTEC)
				    throw new Exception("Symbology not supported");
                _Symbology = value;
				InvalidateBarcode();
			}
			get { return _Symbology; }
		}

		[Category("Custom"),
		Description("Parameters for the Aztec Bar code generation"),
        RefreshProperties(RefreshProperties.Repaint)]
        public BCE_AztecParams AztecParams
		{
			set
			{
				_AztecParams = value;
				// The parameters are stored in any case but trigger re-encoding only under Aztec.
				if (_Symbology == BCE_Symbology.AZTEC)
					InvalidateBarcode();
			}
			get { return _AztecParams; }
		}

		[Category("Custom"),
		Description("Color used to draw the control's border ")]
		public Color BorderColor
		{
			set
			{
				_BorderColor = value;
				// Border changes need only a repaint; the bar code image is not rebuilt.
				this.Invalidate();
			}
			get { return _BorderColor; }
		}

		[Category("Custom"),
		DefaultValue(1),
		Description("Witdth of the pen used to draw the control's border")]
        public int BorderWidth
		{
			set
			{
				// Negative widths are rejected; 0 is allowed and turns the border off in OnPaint.
				if (value < 0)
					throw new Exception("Border width can't be negative");
				_BorderWidth = value;
				this.Invalidate();
			}
			get { return _BorderWidth; }
		}


		[Category("Custom"),
		Description(".NET Control's version")]
		public string Version
		{
			get 
			{
				// Reports the version of the assembly that contains this control.
				Assembly myAssembly = Assembly.GetExecutingAssembly();
				return myAssembly.GetName().Version.ToString();
			}
		}

		[Category("Custom"),
		Description("EZCWriter version")]
		public string Version_Writer
		{
			get 
			{
				// The high byte becomes the major part in hex and the low byte two hex digits, so
				// 0x010A shows as 1.0A.
				int nHi = ezw.GetVersion() / 0x100;
				return nHi.ToString("X") + "." + (ezw.GetVersion() % 0x100).ToString("X2");
			}
		}

		[Category("Custom"),
		Description("BCBitEncoder version")]
		public string Version_BitEncoder
		{
			get 
			{ 
				int nHi = bitEnc.GetVersion() / 0x100;
				return nHi.ToString("X") + "." + (bitEnc.GetVersion() % 0x100).ToString("X2");
			}
		}

		[Category("Custom"),
		Description("BCImgEncoder version")]
		public string Version_ImgEncoder
		{
			get 
			{ 
				int nHi = imgEnc.GetVersion() / 0x100;
				return nHi.ToString("X") + "." + (imgEnc.GetVersion() % 0x100).ToString("X2");
			}
		}
    }
}
