/*
 * Tests the writer, which packs command lines, files and XML into one data message and cuts it
 * into bar code pages. The tests cover saved sizes and files, page-size limits and page counts,
 * compression, and the control's refusal of a page past the last.
 */
using System;
using System.IO;
using System.Linq;
using LANLETIX.DataCollection.EZConfig;
using Xunit;

public class WriterTests
{
	[Fact]
	public void ComposesAMessageAndItsBarcode()
	{
		using (var w = Shared.Writer())
		{
			Assert.Equal(3, w.NumberOfObjects);
			Assert.True(w.DataSize > 400);
			Assert.Equal(1, w.NumberOfBarcodes);
			byte[] page = Shared.Page(w, 0);
			// Each page's reported size matches the bytes GetBarcode returns, and SaveDataMsg
			// writes exactly DataSize bytes.
			Assert.Equal(w.GetBarcodeSize(0), page.Length);
			string bc = Shared.Temp("bc"), msg = Shared.Temp("msg");
			w.SaveBarcode(0, bc);
			w.SaveDataMsg(msg);
			Assert.Equal(page, File.ReadAllBytes(bc));
			Assert.Equal(w.DataSize, new FileInfo(msg).Length);
		}
	}

	[Fact]
	public void BarcodeSizeAndCountRules()
	{
		using (var w = Shared.Writer())
		{
			// Turning compression off and setting the smallest page size spreads the message over
			// more than five pages, each within the limit.
			w.Compression = 0;
			w.MaxBarcodeSize = w.BarcodeSize_LowerBound;
			int pages = w.NumberOfBarcodes;
			Assert.True(pages > 5);
			Assert.All(Enumerable.Range(0, pages), i => Assert.True(w.GetBarcodeSize(i) <= w.MaxBarcodeSize));
			// A forced count replaces the count derived from the size limit.
			w.ForcedNumberOfBarcodes = 3;
			Assert.Equal(3, w.NumberOfBarcodes);
			// MaxBarcodeSize accepts its lower bound but throws one below it or one above the
			// upper bound.
			Shared.Fails(EZC_ErrValues.EZC_ERR_INVALID_ARGUMENT, () => w.MaxBarcodeSize = w.BarcodeSize_LowerBound - 1);
			Shared.Fails(EZC_ErrValues.EZC_ERR_INVALID_ARGUMENT, () => w.MaxBarcodeSize = w.BarcodeSize_UpperBound + 1);
			Shared.Fails(EZC_ErrValues.EZC_ERR_OPEN_FILE, () => w.AddFile("/nonexistent/file", "\\x", EZC_FileFlags.NONE));
		}
	}

	[Fact]
	public void CompressionShrinksARepetitiveMessage()
	{
		using (var w = new EZWriter())
		{
			w.AddFile(new byte[5000], "\\zeros", EZC_FileFlags.NONE);
			w.Compression = 0;
			int raw = w.DataSize;
			w.Compression = 9;
			// At level 9, 5000 zero bytes must shrink by more than ten times.
			Assert.True(w.DataSize < raw / 10);
		}
	}

	[Fact]
	public void ControlRefusesAPagePastTheLast()
	{
		using (var c = new EZConfigControl())
		{
			c.AddCommandLine("one", EZC_CmdFlags.NONE);
			c.ForcedNumberOfBarcodes = 2;
			// With two forced pages, ActiveBarcode accepts 2 but not 3, and a refused value leaves
			// the active page unchanged.
			c.ActiveBarcode = 2;
			Assert.Throws<Exception>(() => c.ActiveBarcode = 3);
			Assert.Equal(2, c.ActiveBarcode);
		}
	}
}
