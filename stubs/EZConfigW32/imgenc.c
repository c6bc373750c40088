/* Stand-in for the native library EZConfigW32, written for Linux and Mono: the image encoder
 * (BCImgEncoder*), which draws the 1-bit image with libgdiplus, into a window with libX11, and
 * saves it (TIFF with libtiff, which keeps the resolution). The desktop's clipboard is not
 * rebuilt: CopyToClipboard writes a PNG file, named by EZCONFIG_CLIPBOARD or else
 * ezconfig-clipboard.png in the temp folder. See ../../README.md. */
#include "common.h"

#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <tiffio.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

/* The few calls of the GDI+ flat API that libgdiplus exports. */
typedef struct { uint32_t d1; uint16_t d2, d3; unsigned char d4[8]; } CLSID;
typedef struct { uint32_t version; void *callback; int no_thread, no_codecs; } StartupInput;
int GdiplusStartup(uintptr_t *token, const StartupInput *input, void *output);
int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, void *scan0, void **bitmap);
int GdipDisposeImage(void *image);
int GdipBitmapSetResolution(void *bitmap, float x, float y);
int GdipSaveImageToFile(void *image, const uint16_t *filename, const CLSID *encoder, const void *params);
int GdipCreateHBITMAPFromBitmap(void *bitmap, void **hbitmap, uint32_t background);
int GdipCreateFromHDC(void *hdc, void **graphics);
int GdipDeleteGraphics(void *graphics);
int GdipDrawImageRectI(void *graphics, void *image, int x, int y, int width, int height);
int GdipSetInterpolationMode(void *graphics, int mode);
int GdipSetPixelOffsetMode(void *graphics, int mode);

#define PIXEL_FORMAT_32BPP_ARGB 0x0026200A
#define INTERPOLATION_NEAREST 5
#define PIXEL_OFFSET_HALF 4
#define DARK 0xFF000000u
#define LIGHT 0xFFFFFFFFu
static const CLSID png_encoder = { 0x557cf406, 0x1a04, 0x11d3, { 0x9a, 0x73, 0x00, 0x00, 0xf8, 0x1e, 0xf3, 0x2e } };

typedef struct {
	ezc_base b;
	void *bitmap;
	uint32_t *pixels;
	int width, height;
} imgenc;

static void clear_image(imgenc *e)
{
	if (e->bitmap)
		GdipDisposeImage(e->bitmap);
	free(e->pixels);
	e->bitmap = NULL;
	e->pixels = NULL;
	e->width = e->height = 0;
}

void *BCImgEncoderOpen(void)
{
	static uintptr_t token;
	StartupInput input = { 1, NULL, 0, 0 };

	if (!token)
		GdiplusStartup(&token, &input, NULL);
	return handle_open(sizeof(imgenc), KIND_IMGENC);
}

unsigned char BCImgEncoderClear(imgenc *e)
{
	clear_image(e);
	return ok(e);
}

void BCImgEncoderClose(void *h)
{
	if (is_kind(h, KIND_IMGENC)) {
		clear_image(h);
		handle_close(h);
	}
}

HANDLE_ENTRIES(BCImgEncoder)

static unsigned char load(imgenc *e, const unsigned char *bits, int width, int height, int bpr)
{
	int x, y;

	clear_image(e);
	if (!(e->pixels = malloc((size_t)width * height * 4)))
		return set_err(e, BCE_ERR_MEMORY_ALLOCATION, "Out of memory");
	for (y = 0; y < height; y++)
		for (x = 0; x < width; x++)
			e->pixels[y * width + x] = (bits[y * bpr + x / 8] >> (7 - x % 8) & 1) ? DARK : LIGHT;
	if (GdipCreateBitmapFromScan0(width, height, width * 4, PIXEL_FORMAT_32BPP_ARGB, e->pixels, &e->bitmap)) {
		clear_image(e);
		return set_err(e, BCE_ERR_MEMORY_ALLOCATION, "Cannot create the bitmap");
	}
	e->width = width;
	e->height = height;
	return ok(e);
}

unsigned char BCImgEncoderLoadFromBitEncoder(imgenc *e, void *hBCBitEncoder)
{
	const unsigned char *bits;
	int width, height, bpr;

	if (!bitenc_bits(hBCBitEncoder, &bits, &width, &height, &bpr))
		return set_err(e, BCE_ERR_NOT_YET_ENCODED, "The bit encoder holds no image");
	return load(e, bits, width, height, bpr);
}

unsigned char BCImgEncoderLoadFromBuffer(imgenc *e, const unsigned char *pMapOfBits, int nWidth, int nHeight, int nBytesPerRow, int nBitDepth)
{
	if (nBitDepth != 1)
		return set_err(e, BCE_ERR_INVALID_BITDEPTH, "Bit depth %d is not 1", nBitDepth);
	if (!pMapOfBits || nWidth < 1 || nHeight < 1 || nBytesPerRow < (nWidth + 7) / 8)
		return set_err(e, BCE_ERR_INVALID_ARGUMENT, "Invalid image");
	return load(e, pMapOfBits, nWidth, nHeight, nBytesPerRow);
}

/* The scale that fits the image into width x height with square modules, whole where it can. */
static float fit(imgenc *e, int width, int height)
{
	float s = (float)width / e->width < (float)height / e->height ? (float)width / e->width : (float)height / e->height;
	return s >= 1 ? (float)(int)s : s;
}

/* Under Mono the hdc is the GpGraphics that Graphics.GetHdc has marked busy; a Graphics made
 * from it draws on the same surface. */
unsigned char BCImgEncoderDisplayInDC(imgenc *e, void *hdc, int left, int top, int width, int height)
{
	void *g;
	float s;
	int err;

	if (!e->bitmap)
		return set_err(e, BCE_ERR_NO_DATA, "No image is loaded");
	if (!hdc || GdipCreateFromHDC(hdc, &g))
		return set_err(e, BCE_ERR_INVALID_ARGUMENT, "Not a device context");
	if ((s = fit(e, width, height)) > 0) {
		GdipSetInterpolationMode(g, INTERPOLATION_NEAREST);
		GdipSetPixelOffsetMode(g, PIXEL_OFFSET_HALF);
		err = GdipDrawImageRectI(g, e->bitmap, left, top, (int)(e->width * s), (int)(e->height * s));
	} else
		err = 0;
	GdipDeleteGraphics(g);
	return err ? set_err(e, BCE_ERR_UNKNOWN, "Cannot draw the image") : ok(e);
}

static int x_error;

static int on_x_error(Display *display, XErrorEvent *event)
{
	(void)display;
	x_error = event->error_code;
	return 0;
}

unsigned char BCImgEncoderDisplay(imgenc *e, void *hWnd, unsigned char fStretch)
{
	Display *d;
	XWindowAttributes a;
	XImage *img;
	int (*old)(Display *, XErrorEvent *);
	int x, y, width, height;
	float s = 1;

	if (!e->bitmap)
		return set_err(e, BCE_ERR_NO_DATA, "No image is loaded");
	if (!(d = XOpenDisplay(NULL)))
		return set_err(e, BCE_ERR_UNKNOWN, "Cannot open the display");
	x_error = 0;
	old = XSetErrorHandler(on_x_error);
	if (!XGetWindowAttributes(d, (Window)hWnd, &a) || x_error) {
		XSetErrorHandler(old);
		XCloseDisplay(d);
		return set_err(e, BCE_ERR_INVALID_ARGUMENT, "Not a window");
	}
	if (fStretch)
		s = fit(e, a.width, a.height);
	width = (int)(e->width * s), height = (int)(e->height * s);
	if (width > 0 && height > 0 && (img = XCreateImage(d, a.visual, (unsigned)a.depth, ZPixmap, 0, NULL, (unsigned)width, (unsigned)height, 32, 0))) {
		GC gc = XCreateGC(d, (Window)hWnd, 0, NULL);
		img->data = malloc((size_t)img->bytes_per_line * height);
		for (y = 0; img->data && y < height; y++)
			for (x = 0; x < width; x++)
				XPutPixel(img, x, y, e->pixels[(int)(y / s) * e->width + (int)(x / s)] == DARK ? BlackPixelOfScreen(a.screen) : WhitePixelOfScreen(a.screen));
		if (img->data)
			XPutImage(d, (Window)hWnd, gc, img, 0, 0, 0, 0, (unsigned)width, (unsigned)height);
		XFreeGC(d, gc);
		XDestroyImage(img);
	}
	XSync(d, False);
	XSetErrorHandler(old);
	XCloseDisplay(d);
	return x_error ? set_err(e, BCE_ERR_UNKNOWN, "Cannot draw into the window") : ok(e);
}

void *BCImgEncoderCreateDIB(imgenc *e, int dpi)
{
	void *hbitmap = NULL;

	if (!e->bitmap)
		set_err(e, BCE_ERR_NO_DATA, "No image is loaded");
	else if (dpi < 1)
		set_err(e, BCE_ERR_INVALID_ARGUMENT, "Invalid dpi");
	else if (GdipBitmapSetResolution(e->bitmap, (float)dpi, (float)dpi) || GdipCreateHBITMAPFromBitmap(e->bitmap, &hbitmap, LIGHT))
		set_err(e, BCE_ERR_MEMORY_ALLOCATION, "Cannot create the bitmap");
	else
		ok(e);
	return hbitmap;
}

unsigned char BCImgEncoderDeleteDIB(imgenc *e, void *hBitmap)
{
	if (!hBitmap || GdipDisposeImage(hBitmap))
		return set_err(e, BCE_ERR_INVALID_ARGUMENT, "Not a bitmap");
	return ok(e);
}

static unsigned char save_png(imgenc *e, int dpi, const uint16_t *filename)
{
	if (!e->bitmap)
		return set_err(e, BCE_ERR_NO_DATA, "No image is loaded");
	if (dpi < 1 || !filename)
		return set_err(e, BCE_ERR_INVALID_ARGUMENT, "Invalid dpi or file name");
	GdipBitmapSetResolution(e->bitmap, (float)dpi, (float)dpi);
	if (GdipSaveImageToFile(e->bitmap, filename, &png_encoder, NULL))
		return set_err(e, BCE_ERR_CREATE_FILE, "Cannot write the image file");
	return ok(e);
}

/* A bilevel TIFF, CCITT G4, 1 for black, at dpi. */
unsigned char BCImgEncoderSaveTiff(imgenc *e, int dpi, const uint16_t *pszFilename)
{
	char *name;
	TIFF *tiff;
	unsigned char *row;
	int x, y, good;

	if (!e->bitmap)
		return set_err(e, BCE_ERR_NO_DATA, "No image is loaded");
	if (dpi < 1 || !(name = u16to8(pszFilename)))
		return set_err(e, BCE_ERR_INVALID_ARGUMENT, "Invalid dpi or file name");
	tiff = TIFFOpen(name, "w");
	free(name);
	if (!tiff)
		return set_err(e, BCE_ERR_CREATE_FILE, "Cannot create the image file");
	TIFFSetField(tiff, TIFFTAG_IMAGEWIDTH, e->width);
	TIFFSetField(tiff, TIFFTAG_IMAGELENGTH, e->height);
	TIFFSetField(tiff, TIFFTAG_BITSPERSAMPLE, 1);
	TIFFSetField(tiff, TIFFTAG_SAMPLESPERPIXEL, 1);
	TIFFSetField(tiff, TIFFTAG_PHOTOMETRIC, PHOTOMETRIC_MINISWHITE);
	TIFFSetField(tiff, TIFFTAG_COMPRESSION, COMPRESSION_CCITTFAX4);
	TIFFSetField(tiff, TIFFTAG_ROWSPERSTRIP, e->height);
	TIFFSetField(tiff, TIFFTAG_XRESOLUTION, (float)dpi);
	TIFFSetField(tiff, TIFFTAG_YRESOLUTION, (float)dpi);
	TIFFSetField(tiff, TIFFTAG_RESOLUTIONUNIT, RESUNIT_INCH);
	good = (row = malloc((size_t)(e->width + 7) / 8)) != NULL;
	for (y = 0; good && y < e->height; y++) {
		memset(row, 0, (size_t)(e->width + 7) / 8);
		for (x = 0; x < e->width; x++)
			if (e->pixels[y * e->width + x] == DARK)
				row[x / 8] |= (unsigned char)(0x80 >> (x % 8));
		good = TIFFWriteScanline(tiff, row, (uint32_t)y, 0) == 1;
	}
	TIFFClose(tiff);
	free(row);
	return good ? ok(e) : set_err(e, BCE_ERR_WRITE_FILE, "Cannot write the image file");
}

unsigned char BCImgEncoderSavePng(imgenc *e, const uint16_t *pszFilename)
{
	return save_png(e, 96, pszFilename);
}

unsigned char BCImgEncoderCopyToClipboard(imgenc *e, int dpi)
{
	const char *name = getenv("EZCONFIG_CLIPBOARD"), *tmp = getenv("TMPDIR");
	char path[4096];
	uint16_t wide[4096];

	if (name && *name)
		snprintf(path, sizeof path, "%s", name);
	else
		snprintf(path, sizeof path, "%s/ezconfig-clipboard.png", tmp && *tmp ? tmp : "/tmp");
	u8to16(path, wide, 4096);
	return save_png(e, dpi, wide);
}
