using System;
using System.Drawing;
using System.IO;
using System.Linq;
using LANLETIX.DataCollection.EZConfig;
using Xunit;
using ZXing;
using ZXing.Aztec;
using ZXing.Common;

// Helpers shared by the tests.
static class Shared
{
	public static string Temp(string name)
	{
		return Path.Combine(Path.GetTempPath(), "ezc-" + Guid.NewGuid().ToString("N") + "-" + name);
	}

	public static void Fails(EZC_ErrValues err, Action call)
	{
		Assert.Equal(err, Assert.Throws<EZConfigException>(() => call()).ErrNum);
	}

	// A message of several objects; with pages > 1 its bar codes are cut to that many.
	public static EZWriter Writer(int pages = 1, string pwd = "secret")
	{
		var w = new EZWriter(EZC_DataFlags.REBOOT, EZC_BarcodeFlags.BEEP, 7);
		w.EncryptionPwd = pwd;
		w.ForcedNumberOfBarcodes = pages > 1 ? pages : 0;
		w.AddCommandLine("setup.exe /quiet", EZC_CmdFlags.NONE);
		w.AddFile(Enumerable.Range(0, 400).Select(i => (byte)(i * 7)).ToArray(), "\\Windows\\data.bin", EZC_FileFlags.NONE);
		w.AddEasyXmlText("<a>\n  <b>1</b>\n</a>", "\\Windows\\conf.xml", EZC_EasyXmlFlags.NONE, true);
		return w;
	}

	public static byte[] Page(EZWriter w, int index)
	{
		byte[] page;
		w.GetBarcode(index, out page);
		return page;
	}

	// A picture of a 1-bit image, scale pixels a bit, with a light margin of 4 bits.
	public static Bitmap Picture(byte[] bits, int width, int height, int bytesPerRow, int scale)
	{
		var picture = new Bitmap((width + 8) * scale, (height + 8) * scale);
		using (var g = Graphics.FromImage(picture))
			g.Clear(Color.White);
		for (int y = 0; y < height * scale; y++)
			for (int x = 0; x < width * scale; x++)
				if ((bits[y / scale * bytesPerRow + x / scale / 8] & (0x80 >> (x / scale % 8))) != 0)
					picture.SetPixel(x + 4 * scale, y + 4 * scale, Color.Black);
		return picture;
	}

	static float Brightness(Bitmap picture, int x, int y)
	{
		return x < 0 || y < 0 ? 1 : picture.GetPixel(x, y).GetBrightness();
	}

	// Reads an Aztec symbol back from a picture and returns its bytes. Each dark pixel spreads one
	// pixel right and down, closing the control's one-pixel undercut between modules.
	public static byte[] ReadAztec(Bitmap picture)
	{
		var pixels = new byte[picture.Width * picture.Height];
		for (int y = 0; y < picture.Height; y++)
			for (int x = 0; x < picture.Width; x++)
				pixels[y * picture.Width + x] = (byte)(255 * Math.Min(Math.Min(Brightness(picture, x, y), Brightness(picture, x - 1, y)),
					Math.Min(Brightness(picture, x, y - 1), Brightness(picture, x - 1, y - 1))));
		var source = new PlanarYUVLuminanceSource(pixels, picture.Width, picture.Height, 0, 0, picture.Width, picture.Height, false);
		var result = new AztecReader().decode(new BinaryBitmap(new HybridBinarizer(source)));
		Assert.NotNull(result);
		return result.Text.Select(c => (byte)c).ToArray();
	}
}
