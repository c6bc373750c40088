/*
 * Tests the bit encoder, which turns a writer's bar code page or raw bytes into a 1-bit Aztec
 * image. The result is checked by drawing the bits with Shared.Picture and decoding them with
 * Shared.ReadAztec. Each test calls the encoder in order: load, encode, optionally undercut, then
 * read or save the bits. Other tests cover the encoder's parameters, its error codes for calls
 * made out of order, and the control rendering raw bytes and loaded files as the same symbol.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using LANLETIX.DataCollection.EZConfig;
using Xunit;

public class BitEncoderTests
{
	/// <summary>
	/// Reads the encoder's bits and checks that there is one packed row of BytesPerRow bytes for
	/// each of Height rows, so callers can index bits[y * BytesPerRow + x / 8].
	/// </summary>
	static byte[] Bits(BCBitEncoder e)
	{
		byte[] bits;
		e.GetBits(out bits);
		Assert.Equal(e.Height * e.BytesPerRow, bits.Length);
		return bits;
	}

	[Fact]
	public void EncodesAWriterPageAsAztec()
	{
		using (var w = Shared.Writer(2))
		using (var e = new BCBitEncoder())
		{
			e.Load(w, 1);
			e.EncodeAztec(new BCE_AztecParams(0, 0, 0, 0));
			Assert.Equal(e.Width, e.Height);
			Assert.Equal(1, e.BitDepth);
			// Rows are padded to whole bytes: a symbol 27 modules wide gives (27 + 7) / 8 = 4
			// bytes per row.
			Assert.Equal((e.Width + 7) / 8, e.BytesPerRow);
			// The picture is drawn from the undercut bits at scale 1, so decoding relies on
			// ReadAztec spreading dark pixels across the gaps the undercut leaves.
			e.Undercut(5, 1, BCE_UnderCut.DOTTED);
			byte[] bits = Bits(e);
			Assert.Equal(Shared.Page(w, 1), Shared.ReadAztec(Shared.Picture(bits, e.Width, e.Height, e.BytesPerRow, 1)));
			string pbm = Shared.Temp("pbm");
			e.SaveBits(pbm);
			// SaveBits must write a binary PBM: the ASCII header P4, then width and height, then
			// the same packed rows that GetBits returns.
			byte[] head = Encoding.ASCII.GetBytes("P4\n" + e.Width + " " + e.Height + "\n");
			Assert.Equal(head.Concat(bits), File.ReadAllBytes(pbm));
		}
	}

	[Fact]
	public void ParametersShapeTheImage()
	{
		using (var e = new BCBitEncoder())
		{
			e.Load(Encoding.ASCII.GetBytes("parameters of the Aztec symbol"));
			e.EncodeAztec(new BCE_AztecParams(0, 0, 0, 0));
			int size = e.Width;
			byte[] plain = Bits(e);
			// Only the first row is compared, bit by bit with the mask 0x80 >> (x % 8); every one
			// of its pixels must differ between the plain and the inverted image.
			e.EncodeAztec(new BCE_AztecParams(0, 0, 0, 1));
			byte[] inverted = Bits(e);
			for (int x = 0; x < size; x++)
				Assert.NotEqual(plain[x / 8] & (0x80 >> (x % 8)), inverted[x / 8] & (0x80 >> (x % 8)));
			// A nonzero second parameter must yield a wider symbol than the default.
			e.EncodeAztec(new BCE_AztecParams(0, 50, 0, 0));
			Assert.True(e.Width > size);
			// The symbol is encoded afresh before each undercut, because undercutting an already
			// scaled encoding fails with BCE_ERR_ALREADY_SCALED.
			e.EncodeAztec(new BCE_AztecParams(0, 0, 0, 0));
			e.Undercut(5, 1, BCE_UnderCut.DOTTED);
			Assert.Equal(size * 5, e.Width);
			Assert.Equal(size * 5, e.Height);
			byte[] dotted = Bits(e);
			Shared.Fails(EZC_ErrValues.BCE_ERR_ALREADY_SCALED, () => e.Undercut(5, 1, BCE_UnderCut.SOLID));
			e.EncodeAztec(new BCE_AztecParams(0, 0, 0, 0));
			e.Undercut(5, 1, BCE_UnderCut.SOLID);
			byte[] solid = Bits(e);
			// Both images have the same size, so the solid undercut must set more pixels than the
			// dotted one.
			Assert.True(solid.Sum(b => Ones(b)) > dotted.Sum(b => Ones(b)));
		}
	}

	/// <summary>
	/// Counts set bits by shifting right until the byte is zero; 0xA5 gives 4.
	/// </summary>
	static int Ones(byte b)
	{
		int n = 0;
		for (; b != 0; b >>= 1)
			n += b & 1;
		return n;
	}

	[Fact]
	public void RefusesWhatCannotBeEncoded()
	{
		using (var e = new BCBitEncoder())
		using (var empty = new EZWriter())
		{
			// Encoding before any Load reports no data, while undercutting after Load but before
			// encoding reports not yet encoded.
			Shared.Fails(EZC_ErrValues.BCE_ERR_NO_DATA, () => e.EncodeAztec(new BCE_AztecParams(0, 0, 0, 0)));
			// A writer with no objects has no page 0 to load.
			Shared.Fails(EZC_ErrValues.BCE_ERR_ACCESSING_EZWRITER, () => e.Load(empty, 0));
			e.Load(new byte[] { 1, 2, 3 });
			Shared.Fails(EZC_ErrValues.BCE_ERR_NOT_YET_ENCODED, () => e.Undercut(5, 1, BCE_UnderCut.DOTTED));
			Shared.Fails(EZC_ErrValues.BCE_ERR_INVALID_ARGUMENT, () => e.EncodeAztec(new BCE_AztecParams(1, 0, 0, 0)));
		}
	}

	[Fact]
	public void ControlEncodesRawDataAndLoadedData()
	{
		byte[] data = Encoding.ASCII.GetBytes("RAW DATA FOR THE CONTROL, LONGER THAN A PAGE HEADER");
		string file = Shared.Temp("raw");
		File.WriteAllBytes(file, data);
		using (var e = new BCBitEncoder())
		using (var raw = new EZConfigControl())
		using (var loaded = new EZConfigControl())
		{
			e.Load(data);
			e.EncodeAztec(new BCE_AztecParams(0, 0, 0, 0));
			e.Undercut(5, 1, BCE_UnderCut.DOTTED);
			// Setting RawData makes the control encode those bytes instead of the command line
			// added before them, so its width must equal the encoder's width for the same bytes.
			raw.AddCommandLine("a writer page that the raw data replaces", EZC_CmdFlags.NONE);
			raw.RawData = Encoding.ASCII.GetString(data);
			raw.DeleteDIB(raw.CreateDIB(96));
			// The same bytes read from a file must decode back exactly.
			loaded.LoadBitEncoderData(file);
			IntPtr dib = loaded.CreateDIB(96);
			using (var image = Image.FromHbitmap(dib))
				Assert.Equal(data, Shared.ReadAztec(image));
			loaded.DeleteDIB(dib);
			Assert.Equal(e.Width, raw.ImgWidth);
		}
	}
}
