/* Stand-in for the native library EZConfigW32, written for Linux and Mono: the bit encoder
 * (BCBitEncoder*), which encodes data as an Aztec symbol with libzint into a 1-bit image, one bit
 * a module, most significant bit first, 1 for a dark module. See ../../README.md. */
#include "common.h"

#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <zint.h>

typedef struct {
	ezc_base b;
	buf data;
	int loaded, encoded, scaled;
	int width, height, bpr;
	unsigned char *bits;
} bitenc;

static void clear_image(bitenc *e)
{
	free(e->bits);
	e->bits = NULL;
	e->encoded = e->scaled = e->width = e->height = e->bpr = 0;
}

void *BCBitEncoderOpen(void)
{
	return handle_open(sizeof(bitenc), KIND_BITENC);
}

unsigned char BCBitEncoderClear(bitenc *e)
{
	clear_image(e);
	buf_free(&e->data);
	e->loaded = 0;
	return ok(e);
}

void BCBitEncoderClose(void *h)
{
	if (is_kind(h, KIND_BITENC)) {
		BCBitEncoderClear(h);
		handle_close(h);
	}
}

HANDLE_ENTRIES(BCBitEncoder)

static unsigned char load(bitenc *e, const unsigned char *p, size_t n)
{
	BCBitEncoderClear(e);
	if (buf_put(&e->data, p, n))
		return set_err(e, BCE_ERR_MEMORY_ALLOCATION, "Out of memory");
	e->loaded = 1;
	return ok(e);
}

unsigned char BCBitEncoderLoadFromEZConfig(bitenc *e, void *hEZWriter, int nBCIndex)
{
	const unsigned char *p;
	size_t n;

	if (!writer_barcode(hEZWriter, nBCIndex, &p, &n))
		return set_err(e, BCE_ERR_ACCESSING_EZWRITER, "The writer has no bar code %d", nBCIndex);
	return load(e, p, n);
}

unsigned char BCBitEncoderLoadFromBuffer(bitenc *e, const unsigned char *pbData, int nSize)
{
	if (!pbData || nSize < 0)
		return set_err(e, BCE_ERR_INVALID_ARGUMENT, "No buffer");
	return load(e, pbData, (size_t)nSize);
}

unsigned char BCBitEncoderLoadFromFile(bitenc *e, const uint16_t *pszFilename)
{
	buf data = { 0 };
	int err = read_file(pszFilename, &data, BCE_ERR_OPEN_FILE, BCE_ERR_READ_FILE);
	unsigned char res = err ? set_err(e, err, "Cannot read the file") : load(e, data.p, data.n);
	buf_free(&data);
	return res;
}

static int dark(const bitenc *e, int x, int y)
{
	return x < e->width && y < e->height && (e->bits[y * e->bpr + x / 8] >> (7 - x % 8) & 1);
}

static unsigned char *new_image(bitenc *e, int width, int height)
{
	unsigned char *bits = calloc((size_t)height, (size_t)(width + 7) / 8);
	if (!bits)
		set_err(e, BCE_ERR_MEMORY_ALLOCATION, "Out of memory");
	return bits;
}

static void set_image(bitenc *e, unsigned char *bits, int width, int height)
{
	free(e->bits);
	e->bits = bits;
	e->width = width;
	e->height = height;
	e->bpr = (width + 7) / 8;
}

/* ecp is the error correction percentage, mapped to libzint's levels 10, 23, 36 and 50%. */
unsigned char BCBitEncoderEncodeAztec(bitenc *e, int flags, int ecp, int menu, int rvideo)
{
	struct zint_symbol *s;
	unsigned char *bits;
	int x, y, res;

	if (flags != 0 || ecp < 0 || ecp > 100)
		return set_err(e, BCE_ERR_INVALID_ARGUMENT, "flags must be 0 and ecp 0..100");
	if (!e->loaded || !e->data.n)
		return set_err(e, BCE_ERR_NO_DATA, "There is no data to encode");
	if (!(s = ZBarcode_Create()))
		return set_err(e, BCE_ERR_MEMORY_ALLOCATION, "Out of memory");
	clear_image(e);
	s->symbology = BARCODE_AZTEC;
	s->input_mode = DATA_MODE;
	s->option_1 = ecp <= 10 ? 1 : ecp <= 23 ? 2 : ecp <= 36 ? 3 : 4;
	s->output_options = menu ? READER_INIT : 0;
	res = ZBarcode_Encode(s, e->data.p, (int)e->data.n);
	if (res >= ZINT_ERROR) {
		set_err(e, BCE_ERR_AZTEC_GENERATION, "%s", s->errtxt);
		ZBarcode_Delete(s);
		return 0;
	}
	if (!(bits = new_image(e, s->width, s->rows))) {
		ZBarcode_Delete(s);
		return 0;
	}
	/* libzint packs a row's modules least significant bit first */
	for (y = 0; y < s->rows; y++)
		for (x = 0; x < s->width; x++)
			if (((s->encoded_data[y][x / 8] >> (x % 8)) & 1) != (rvideo != 0))
				bits[y * ((s->width + 7) / 8) + x / 8] |= (unsigned char)(0x80 >> (x % 8));
	set_image(e, bits, s->width, s->rows);
	ZBarcode_Delete(s);
	e->encoded = 1;
	return ok(e);
}

/* Each module becomes scale x scale pixels; ucut pixels come off the right and bottom of dark
 * modules: all of them (DOTTED), only towards a light neighbour (SOLID), or none (NONE). */
unsigned char BCBitEncoderUndercut(bitenc *e, int nScale, int nUcut, int uCutType)
{
	unsigned char *bits;
	int x, y;

	if (!e->encoded)
		return set_err(e, BCE_ERR_NOT_YET_ENCODED, "Encode first");
	if (e->scaled)
		return set_err(e, BCE_ERR_ALREADY_SCALED, "Already scaled");
	if (nScale < 1 || nScale > 64 || nUcut < 0 || nUcut >= nScale || uCutType < 0 || uCutType > 2)
		return set_err(e, BCE_ERR_INVALID_ARGUMENT, "Invalid scale, undercut or type");
	if (!(bits = new_image(e, e->width * nScale, e->height * nScale)))
		return 0;
	for (y = 0; y < e->height * nScale; y++)
		for (x = 0; x < e->width * nScale; x++) {
			int mx = x / nScale, my = y / nScale, right = x % nScale >= nScale - nUcut, bottom = y % nScale >= nScale - nUcut;
			if (!dark(e, mx, my)
				|| (uCutType == 1 && (right || bottom))
				|| (uCutType == 2 && ((right && !dark(e, mx + 1, my)) || (bottom && !dark(e, mx, my + 1)))))
				continue;
			bits[y * ((e->width * nScale + 7) / 8) + x / 8] |= (unsigned char)(0x80 >> (x % 8));
		}
	set_image(e, bits, e->width * nScale, e->height * nScale);
	e->scaled = 1;
	return ok(e);
}

int bitenc_bits(void *h, const unsigned char **bits, int *w, int *hgt, int *bpr)
{
	bitenc *e = h;
	if (!is_kind(h, KIND_BITENC) || !e->encoded)
		return 0;
	*bits = e->bits, *w = e->width, *hgt = e->height, *bpr = e->bpr;
	return 1;
}

unsigned char BCBitEncoderGetBits(bitenc *e, unsigned char *pBuffer, int *nSize)
{
	int n = e->height * e->bpr;

	if (!e->encoded)
		return set_err(e, BCE_ERR_NOT_YET_ENCODED, "Encode first");
	if (pBuffer && *nSize < n)
		return set_err(e, BCE_ERR_INVALID_ARGUMENT, "The buffer holds %d bytes, the image %d", *nSize, n);
	if (pBuffer)
		memcpy(pBuffer, e->bits, (size_t)n);
	*nSize = n;
	return ok(e);
}

/* A PBM (P4) file: the same rows, 1 for black. */
unsigned char BCBitEncoderSaveBits(bitenc *e, const uint16_t *pszFilename)
{
	char head[32];
	buf file = { 0 };
	int err;

	if (!e->encoded)
		return set_err(e, BCE_ERR_NOT_YET_ENCODED, "Encode first");
	snprintf(head, sizeof head, "P4\n%d %d\n", e->width, e->height);
	err = buf_put(&file, head, strlen(head)) || buf_put(&file, e->bits, (size_t)e->height * e->bpr) ? BCE_ERR_MEMORY_ALLOCATION
		: write_file(pszFilename, file.p, file.n, BCE_ERR_CREATE_FILE, BCE_ERR_WRITE_FILE);
	buf_free(&file);
	return err ? set_err(e, err, "Cannot write the file") : ok(e);
}

int BCBitEncoderGetHeight(bitenc *e)
{
	return e->height;
}

int BCBitEncoderGetWidth(bitenc *e)
{
	return e->width;
}

int BCBitEncoderGetBytesPerRow(bitenc *e)
{
	return e->bpr;
}

int BCBitEncoderGetBitDepth(bitenc *e)
{
	return e->encoded ? 1 : 0;
}
