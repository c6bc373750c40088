/* Stand-in for the native library EZConfigW32, written for Linux and Mono: handles, errors,
 * UTF-16 strings, files, zlib and AES-GCM shared by the four parts. See ../../README.md. */
#include "common.h"

#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <zlib.h>
#include <openssl/evp.h>
#include <openssl/rand.h>

#define SALT 16
#define IV 12
#define TAG 16
#define KDF_ROUNDS 10000

void *handle_open(size_t size, int kind)
{
	ezc_base *h = calloc(1, size);
	if (h)
		h->kind = kind;
	return h;
}

void handle_close(void *h)
{
	if (h)
		((ezc_base *)h)->kind = 0;
	free(h);
}

int is_kind(void *h, int kind)
{
	return h && ((ezc_base *)h)->kind == kind;
}

void u8to16(const char *text, uint16_t *out, size_t max)
{
	const unsigned char *s = (const unsigned char *)text;
	size_t i = 0;

	/* the text stays within the basic plane */
	while (*s && i + 1 < max) {
		unsigned c = *s++;
		if (c >= 0xe0 && s[0] && s[1]) {
			c = ((c & 0x0f) << 12) | ((s[0] & 0x3f) << 6) | (s[1] & 0x3f);
			s += 2;
		} else if (c >= 0xc0 && s[0]) {
			c = ((c & 0x1f) << 6) | (s[0] & 0x3f);
			s++;
		}
		out[i++] = (uint16_t)c;
	}
	out[i] = 0;
}

int set_err(void *h, int num, const char *fmt, ...)
{
	ezc_base *b = h;
	char text[256];
	va_list ap;

	if (!b)
		return 0;
	va_start(ap, fmt);
	vsnprintf(text, sizeof text, fmt, ap);
	va_end(ap);
	b->err = num;
	u8to16(text, b->desc, 256);
	return 0;
}

int ok(void *h)
{
	set_err(h, 0, "");
	return 1;
}

int last_err(void *h)
{
	return h ? ((ezc_base *)h)->err : EZC_ERR_INVALID_ARGUMENT;
}

const uint16_t *last_desc(void *h)
{
	return h ? ((ezc_base *)h)->desc : NULL;
}

char *u16to8(const uint16_t *s)
{
	size_t n = 0, i, o = 0;
	char *out;

	if (!s)
		return NULL;
	while (s[n])
		n++;
	if (!(out = malloc(n * 3 + 1)))
		return NULL;
	for (i = 0; i < n; i++) {
		unsigned c = s[i];
		if (c >= 0xd800 && c < 0xdc00 && i + 1 < n && s[i + 1] >= 0xdc00 && s[i + 1] < 0xe000) {
			c = 0x10000 + ((c - 0xd800) << 10) + (s[++i] - 0xdc00);
			out[o++] = (char)(0xf0 | (c >> 18));
			out[o++] = (char)(0x80 | ((c >> 12) & 0x3f));
			out[o++] = (char)(0x80 | ((c >> 6) & 0x3f));
		} else if (c >= 0x800) {
			out[o++] = (char)(0xe0 | (c >> 12));
			out[o++] = (char)(0x80 | ((c >> 6) & 0x3f));
		} else if (c >= 0x80)
			out[o++] = (char)(0xc0 | (c >> 6));
		out[o++] = (char)(c >= 0x80 ? 0x80 | (c & 0x3f) : c);
	}
	out[o] = 0;
	return out;
}

int buf_put(buf *b, const void *p, size_t n)
{
	if (b->n + n > b->cap) {
		size_t cap = (b->n + n) * 2 + 64;
		unsigned char *q = realloc(b->p, cap);
		if (!q)
			return -1;
		b->p = q;
		b->cap = cap;
	}
	if (n && p)
		memcpy(b->p + b->n, p, n);
	b->n += n;
	return 0;
}

int buf_u32(buf *b, uint32_t v)
{
	unsigned char q[4];
	put_u32(q, v);
	return buf_put(b, q, 4);
}

void buf_free(buf *b)
{
	free(b->p);
	memset(b, 0, sizeof *b);
}

uint32_t get_u32(const unsigned char *p)
{
	return p[0] | (p[1] << 8) | (p[2] << 16) | ((uint32_t)p[3] << 24);
}

void put_u32(unsigned char *p, uint32_t v)
{
	p[0] = (unsigned char)v;
	p[1] = (unsigned char)(v >> 8);
	p[2] = (unsigned char)(v >> 16);
	p[3] = (unsigned char)(v >> 24);
}

int read_file(const uint16_t *path, buf *out, int err_open, int err_read)
{
	char *name = u16to8(path), chunk[65536];
	FILE *f = name ? fopen(name, "rb") : NULL;
	size_t n;
	int err = 0;

	free(name);
	if (!f)
		return err_open;
	while ((n = fread(chunk, 1, sizeof chunk, f)) > 0)
		if (buf_put(out, chunk, n))
			err = err_read;
	if (ferror(f))
		err = err_read;
	fclose(f);
	return err;
}

int write_file(const uint16_t *path, const void *p, size_t n, int err_create, int err_write)
{
	char *name = u16to8(path);
	FILE *f = name ? fopen(name, "wb") : NULL;
	int err = 0;

	free(name);
	if (!f)
		return err_create;
	if (fwrite(p, 1, n, f) != n)
		err = err_write;
	if (fclose(f))
		err = err_write;
	return err;
}

int z_pack(int level, const unsigned char *p, size_t n, buf *out)
{
	uLongf len = compressBound(n);
	size_t at = out->n;

	if (buf_u32(out, (uint32_t)n) || buf_put(out, NULL, len))
		return -1;
	if (compress2(out->p + at + 4, &len, p, n, level) != Z_OK)
		return -1;
	out->n = at + 4 + len;
	return 0;
}

int z_unpack(const unsigned char *p, size_t n, buf *out)
{
	uLongf len;
	size_t at = out->n;

	if (n < 4)
		return -1;
	len = get_u32(p);
	if (buf_put(out, NULL, len) || uncompress(out->p + at, &len, p + 4, n - 4) != Z_OK || len != get_u32(p))
		return -1;
	return 0;
}

static int derive(const char *pwd, const unsigned char *salt, unsigned char *key)
{
	return PKCS5_PBKDF2_HMAC(pwd, (int)strlen(pwd), salt, SALT, KDF_ROUNDS, EVP_sha256(), 32, key) == 1;
}

/* seal: in -> out (cipher text, tag written to tag); open: in -> out, checked against tag */
static int gcm(int seal, const unsigned char *key, const unsigned char *iv, const unsigned char *aad, size_t naad,
	const unsigned char *in, size_t n, unsigned char *out, unsigned char *tag)
{
	EVP_CIPHER_CTX *c = EVP_CIPHER_CTX_new();
	int len, good = c && EVP_CipherInit_ex(c, EVP_aes_256_gcm(), NULL, key, iv, seal) == 1
		&& (seal || EVP_CIPHER_CTX_ctrl(c, EVP_CTRL_GCM_SET_TAG, TAG, tag) == 1)
		&& EVP_CipherUpdate(c, NULL, &len, aad, (int)naad) == 1
		&& EVP_CipherUpdate(c, out, &len, in, (int)n) == 1
		&& EVP_CipherFinal_ex(c, out + len, &len) == 1
		&& (!seal || EVP_CIPHER_CTX_ctrl(c, EVP_CTRL_GCM_GET_TAG, TAG, tag) == 1);
	EVP_CIPHER_CTX_free(c);
	return good;
}

int aes_seal(const char *pwd, const unsigned char *aad, size_t naad, const unsigned char *p, size_t n, buf *out)
{
	unsigned char key[32], *q;
	size_t at = out->n;

	if (buf_put(out, NULL, SALT + IV + TAG + n + 16))
		return -1;
	q = out->p + at;
	if (RAND_bytes(q, SALT + IV) != 1 || !derive(pwd, q, key) || !gcm(1, key, q + SALT, aad, naad, p, n, q + SALT + IV + TAG, q + SALT + IV))
		return -1;
	out->n = at + SALT + IV + TAG + n;
	return 0;
}

int aes_open(const char *pwd, const unsigned char *aad, size_t naad, const unsigned char *p, size_t n, buf *out)
{
	unsigned char key[32], tag[TAG];
	size_t at = out->n;

	if (n < SALT + IV + TAG || buf_put(out, NULL, n + 16))
		return -1;
	memcpy(tag, p + SALT + IV, TAG);
	if (!derive(pwd, p, key) || !gcm(0, key, p + SALT, aad, naad, p + SALT + IV + TAG, n - SALT - IV - TAG, out->p + at, tag)) {
		out->n = at;
		return -1;
	}
	out->n = at + n - SALT - IV - TAG;
	return 0;
}
