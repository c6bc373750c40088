/* Stand-in for the native library EZConfigW32, written for Linux and Mono: the parts that the
 * writer, reader, bit encoder and image encoder share. See ../../README.md. */
#ifndef EZCONFIGW32_COMMON_H
#define EZCONFIGW32_COMMON_H

#include <stddef.h>
#include <stdint.h>

#define EZC_VERSION 0x0100

/* EZC_ErrValues (src/EZConfigInterop.cs) */
enum {
	EZC_ERR_MEMORY_ALLOCATION = -2, EZC_ERR_INVALID_ARGUMENT = -3, EZC_ERR_CREATE_FILE = -4,
	EZC_ERR_WRITE_FILE = -5, EZC_ERR_OPEN_FILE = -7, EZC_ERR_READ_FILE = -8,
	EZC_ERR_INVALID_BARCODE = -9, EZC_ERR_ID_MISMATCH = -10, EZC_ERR_INCONSISTENT_SET = -11,
	EZC_ERR_NOTHING_SCANNED = -12, EZC_ERR_INCOMPLETE_SET = -13, EZC_ERR_INVALID_SET_DATA = -15,
	EZC_ERR_UNSUPPORTED_DATA_VER = -16, EZC_ERR_UNKNOWN_OBJECT_ID = -20,
	EZC_ERR_COMPRESSION_CORRUPTION = -23, EZC_ERR_ENCRYPTION_UNKNOWN = -25,
	EZC_ERR_ENCRYPTION_BAD_PWD = -26, EZC_ERR_ENCRYPTION_BAD_INTPWD = -27,
	EZC_ERR_MSG_HAS_INTERNAL_PWD = -28, EZC_ERR_NOT_SECURE = -31, EZC_ERR_EMPTY_MESSAGE = -32,
	BCE_ERR_UNKNOWN = -101, BCE_ERR_MEMORY_ALLOCATION = -102, BCE_ERR_INVALID_ARGUMENT = -103,
	BCE_ERR_CREATE_FILE = -104, BCE_ERR_WRITE_FILE = -105, BCE_ERR_OPEN_FILE = -107,
	BCE_ERR_READ_FILE = -108, BCE_ERR_NO_DATA = -109, BCE_ERR_NOT_YET_ENCODED = -110,
	BCE_ERR_ALREADY_SCALED = -112, BCE_ERR_AZTEC_GENERATION = -113, BCE_ERR_PNG_GENERATION = -114,
	BCE_ERR_INVALID_BITDEPTH = -115, BCE_ERR_ACCESSING_EZWRITER = -116
};

/* EZC_DataFlags and EZC_ExecFlags */
#define DF_DONTFINISH 0x2u
#define DF_MUST_DECRYPT_ALL 0x4u
#define DF_UNSECURE_MODE 0x10000u
#define DF_COMPRESS_PARTIAL 0x20000u
#define DF_ENCRYPT_PARTIAL 0x40000u
#define DF_INTERNAL_PWD 0x80000u
#define XF_MUST_DECRYPT_ALL 0x1u
#define XF_REJECT_INTERNAL_PWD 0x2u
#define XF_ACCEPT_UNSECURE 0x4u

/* Data message: header "EZCM", format version, id, data flags, compressed, encrypted; then
 * records of kind, id, version, body length (u32) and body. */
#define MSG_MAGIC "EZCM"
#define MSG_VERSION 1
#define MSG_HEADER 15
enum { OBJ_CMDLINE = 1, OBJ_FILE, OBJ_EASYXML, OBJ_RAW, OBJ_COMPRESSION, OBJ_ENCRYPTION, OBJ_FINISH };
#define REC_HEADER 7

/* Bar code: header "EZCB", id, bar code flags, index (u16), count (u16), crc32 of the chunk. */
#define BC_MAGIC "EZCB"
#define BC_HEADER 20

/* The password used when a message is encrypted and none was set. */
#define INTERNAL_PWD "EZConfigW32 stand-in internal password"

enum { KIND_WRITER = 0x57, KIND_READER, KIND_BITENC, KIND_IMGENC };

typedef struct {
	int kind;
	int err;
	uint16_t desc[256];
} ezc_base;

typedef struct {
	unsigned char *p;
	size_t n, cap;
} buf;

void *handle_open(size_t size, int kind);
void handle_close(void *h);
/* Sets the handle's last error; returns 0 so that a failing call can return it. */
int set_err(void *h, int num, const char *fmt, ...);
int ok(void *h);
int is_kind(void *h, int kind);
int last_err(void *h);
const uint16_t *last_desc(void *h);

#define HANDLE_ENTRIES(Prefix) \
	int Prefix##GetLastErr(void *h) { return last_err(h); } \
	const uint16_t *Prefix##GetLastErrDesc(void *h) { return last_desc(h); } \
	int Prefix##GetVersion(void *h) { (void)h; return EZC_VERSION; }

char *u16to8(const uint16_t *s);
void u8to16(const char *s, uint16_t *out, size_t max);
int buf_put(buf *b, const void *p, size_t n);
int buf_u32(buf *b, uint32_t v);
void buf_free(buf *b);
uint32_t get_u32(const unsigned char *p);
void put_u32(unsigned char *p, uint32_t v);

/* Reads a whole file (path in UTF-16); 0 or the given open/read error. */
int read_file(const uint16_t *path, buf *out, int err_open, int err_read);
/* Writes bytes to a file (path in UTF-16); 0 or the given create/write error. */
int write_file(const uint16_t *path, const void *p, size_t n, int err_create, int err_write);

/* zlib at level -1..9: u32 raw size, then the stream. */
int z_pack(int level, const unsigned char *p, size_t n, buf *out);
int z_unpack(const unsigned char *p, size_t n, buf *out);
/* AES-256-GCM under a PBKDF2 key: salt, iv, tag, cipher text; aad is authenticated too. */
int aes_seal(const char *pwd, const unsigned char *aad, size_t naad, const unsigned char *p, size_t n, buf *out);
int aes_open(const char *pwd, const unsigned char *aad, size_t naad, const unsigned char *p, size_t n, buf *out);

/* The writer's bar code nIndex, built from its current message; 0 when there is none. */
int writer_barcode(void *hWriter, int nIndex, const unsigned char **p, size_t *n);
/* The bit encoder's 1-bit image; 0 when not encoded. */
int bitenc_bits(void *hBitEnc, const unsigned char **bits, int *w, int *h, int *bpr);

#endif
