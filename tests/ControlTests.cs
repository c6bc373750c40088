/*
 * Tests the Windows Forms control that shows a writer's message as Aztec pages. The tests cover
 * what it paints, what it exports as PNG, TIFF, DIB and clipboard image, where Display draws on a
 * device context, what it paints with no data, and which properties a designer shows. Each image
 * is decoded with Shared.ReadAztec and compared with the page bytes that SaveBarcode writes for
 * the same index.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using LANLETIX.DataCollection.EZConfig;
using Xunit;

public class ControlTests
{
	/// <summary>
	/// An encrypted message forced into two pages, so that the page-switching tests have a second
	/// page to select.
	/// </summary>
	static EZConfigControl TwoPages()
	{
		var c = new EZConfigControl();
		c.Size = new Size(320, 320);
		c.EncryptionPwd = "secret";
		c.AddCommandLine("setup.exe /install /quiet /norestart", EZC_CmdFlags.NONE);
		c.AddFile(new byte[300], "\\Windows\\zeros.bin", EZC_FileFlags.NONE);
		c.ForcedNumberOfBarcodes = 2;
		return c;
	}

	/// <summary>
	/// The control's SaveBarcode takes the file first and the zero-based page index second, the
	/// reverse order of the writer's SaveBarcode.
	/// </summary>
	static byte[] Page(EZConfigControl c, int index)
	{
		string file = Shared.Temp("page");
		c.SaveBarcode(file, index);
		return File.ReadAllBytes(file);
	}

	static Bitmap Painted(Control c)
	{
		var picture = new Bitmap(c.Width, c.Height);
		c.DrawToBitmap(picture, new Rectangle(0, 0, c.Width, c.Height));
		return picture;
	}

	[Fact]
	public void PaintsTheActivePage()
	{
		using (var c = TwoPages())
		{
			Assert.Equal(Page(c, 0), Shared.ReadAztec(Painted(c)));
			// ActiveBarcode counts from 1, so 2 selects the page that SaveBarcode saves as index
			// 1.
			c.ActiveBarcode = 2;
			Assert.Equal(Page(c, 1), Shared.ReadAztec(Painted(c)));
		}
	}

	[Fact]
	public void ExportsTheImage()
	{
		using (var c = TwoPages())
		{
			string png = Shared.Temp("png"), tiff = Shared.Temp("tiff"), clip = Shared.Temp("clip.png");
			c.SavePng(png);
			c.SaveTiff(300, tiff);
			using (var image = new Bitmap(png))
				Assert.Equal(Page(c, 0), Shared.ReadAztec(image));
			using (var image = new Bitmap(tiff))
			{
				// SaveTiff's first argument must appear as the image's horizontal resolution.
				Assert.Equal(300, image.HorizontalResolution);
				Assert.Equal(Page(c, 0), Shared.ReadAztec(image));
			}
			IntPtr dib = c.CreateDIB(96);
			using (var image = Image.FromHbitmap(dib))
				Assert.Equal(Page(c, 0), Shared.ReadAztec(image));
			c.DeleteDIB(dib);
			// The control must write the clipboard image to the file named by EZCONFIG_CLIPBOARD,
			// which lets the test read it back as a PNG.
			Environment.SetEnvironmentVariable("EZCONFIG_CLIPBOARD", clip);
			c.ActiveBarcode = 2;
			c.CopyToClipboard(96);
			using (var image = new Bitmap(clip))
				Assert.Equal(Page(c, 1), Shared.ReadAztec(image));
		}
	}

	[Fact]
	public void DisplaysWhereItsArgumentsSay()
	{
		using (var c = TwoPages())
		using (var picture = new Bitmap(400, 400))
		using (var g = Graphics.FromImage(picture))
		{
			g.Clear(Color.White);
			IntPtr hdc = g.GetHdc();
			// Display takes top before left, so the first dark pixel must lie within ten pixels
			// below y = 100 and right of x = 20, leaving room for a light margin.
			c.Display(hdc, 100, 20, 300, 300);
			g.ReleaseHdc(hdc);
			int top = 400, left = 400;
			for (int y = 0; y < 400; y++)
				for (int x = 0; x < 400; x++)
					if (picture.GetPixel(x, y).GetBrightness() < 0.5)
					{
						top = Math.Min(top, y);
						left = Math.Min(left, x);
					}
			Assert.InRange(top, 100, 110);
			Assert.InRange(left, 20, 30);
		}
	}

	[Fact]
	public void EmptyControlPaintsItsError()
	{
		using (var c = new EZConfigControl())
		{
			c.Size = new Size(320, 60);
			var picture = Painted(c);
			// With no data, the centre stays light, while rows 2 to 13 must hold more than 20 dark
			// pixels of painted error text.
			Assert.True(picture.GetPixel(c.Width / 2, c.Height / 2).GetBrightness() > 0.5);
			int dark = 0;
			for (int x = 2; x < c.Width - 2; x++)
				for (int y = 2; y < 14; y++)
					dark += picture.GetPixel(x, y).GetBrightness() < 0.5 ? 1 : 0;
			Assert.True(dark > 20);
		}
	}

	[Fact]
	public void DesignerHidesItsProperties()
	{
		// A design surface hosts the control as a component so that TypeDescriptor applies the
		// designer's property filtering; Font and BackColor are dropped and ActiveBarcode is kept.
		var surface = new DesignSurface(typeof(Form));
		var host = (IDesignerHost)surface.GetService(typeof(IDesignerHost));
		var control = (EZConfigControl)host.CreateComponent(typeof(EZConfigControl));
		PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(control);
		Assert.Null(properties["Font"]);
		Assert.Null(properties["BackColor"]);
		Assert.NotNull(properties["ActiveBarcode"]);
		surface.Dispose();
	}
}
