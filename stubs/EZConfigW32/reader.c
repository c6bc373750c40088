/* Stand-in for the native library EZConfigW32, written for Linux and Mono: the reader
 * (EZCReader*), which joins bar codes, decrypts, decompresses and walks the message. Running the
 * objects on a device is not rebuilt: the walk records the last object. See ../../README.md. */
#include "common.h"

#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <zlib.h>

typedef struct {
	int ObjNum;
	char ObjType[20];
	char ObjDesc[100];
} ObjectInfo;

typedef struct {
	ezc_base b;
	char **pwds;
	int npwds;
	/* the set of bar codes being scanned */
	int count, have, id;
	uint32_t bc_flags;
	buf *chunks;
	/* the last run */
	buf msg;
	uint32_t data_flags, exec_flags;
	int return_code, good, bad, objects;
	ObjectInfo last;
} reader;

static void clear_set(reader *r)
{
	int i;
	for (i = 0; i < r->count; i++)
		buf_free(&r->chunks[i]);
	free(r->chunks);
	r->chunks = NULL;
	r->count = r->have = 0;
}

void *EZCReaderOpen(void)
{
	return handle_open(sizeof(reader), KIND_READER);
}

unsigned char EZCReaderClearPasswords(reader *r)
{
	while (r->npwds)
		free(r->pwds[--r->npwds]);
	free(r->pwds);
	r->pwds = NULL;
	return ok(r);
}

unsigned char EZCReaderClear(reader *r)
{
	clear_set(r);
	buf_free(&r->msg);
	r->id = r->bc_flags = r->data_flags = r->return_code = r->objects = 0;
	memset(&r->last, 0, sizeof r->last);
	return ok(r);
}

void EZCReaderClose(void *h)
{
	if (is_kind(h, KIND_READER)) {
		EZCReaderClear(h);
		EZCReaderClearPasswords(h);
		handle_close(h);
	}
}

HANDLE_ENTRIES(EZCReader)

unsigned char EZCReaderAddPassword(reader *r, const uint16_t *pszPassword)
{
	char *pwd = u16to8(pszPassword), **list;

	if (!pwd || !*pwd) {
		free(pwd);
		return set_err(r, EZC_ERR_INVALID_ARGUMENT, "Empty password");
	}
	if (!(list = realloc(r->pwds, (r->npwds + 1) * sizeof *list))) {
		free(pwd);
		return set_err(r, EZC_ERR_MEMORY_ALLOCATION, "Out of memory");
	}
	r->pwds = list;
	r->pwds[r->npwds++] = pwd;
	return ok(r);
}

int EZCReaderAddBarcode(reader *r, const unsigned char *p, int n)
{
	int index, count;
	uint32_t id;

	if (!p || n < BC_HEADER || memcmp(p, BC_MAGIC, 4) || (index = p[12] | p[13] << 8) >= (count = p[14] | p[15] << 8)
		|| get_u32(p + 16) != (uint32_t)crc32(0, n > BC_HEADER ? p + BC_HEADER : NULL, (unsigned)(n - BC_HEADER)))
		return set_err(r, EZC_ERR_INVALID_BARCODE, "Not a bar code of an EZConfig message") - 1;
	id = get_u32(p + 4);
	if (r->count && id != (uint32_t)r->id)
		return set_err(r, EZC_ERR_ID_MISMATCH, "The bar code's id %d is not the set's %d", (int)id, r->id) - 1;
	if (r->count && count != r->count)
		return set_err(r, EZC_ERR_INCONSISTENT_SET, "The bar code belongs to a set of %d, not %d", count, r->count) - 1;
	if (!r->count) {
		if (!(r->chunks = calloc((size_t)count, sizeof *r->chunks)))
			return set_err(r, EZC_ERR_MEMORY_ALLOCATION, "Out of memory") - 1;
		r->count = count;
		r->id = (int)id;
	}
	if (!r->chunks[index].p)
		r->have++;
	buf_free(&r->chunks[index]);
	/* a chunk is kept with one byte more, so that an empty one still counts as received */
	if (buf_put(&r->chunks[index], p + BC_HEADER, (size_t)n - BC_HEADER) || buf_put(&r->chunks[index], "", 1)) {
		r->have--;
		buf_free(&r->chunks[index]);
		return set_err(r, EZC_ERR_MEMORY_ALLOCATION, "Out of memory") - 1;
	}
	r->bc_flags = get_u32(p + 8);
	ok(r);
	return index;
}

unsigned char EZCReaderGetBarcodeStatus(reader *r, int nIndex)
{
	return nIndex >= 0 && nIndex < r->count && r->chunks[nIndex].p;
}

int EZCReaderGetNumberOfBarcodes(reader *r)
{
	return r->count;
}

int EZCReaderGetNumberOfRemaining(reader *r)
{
	return r->count - r->have;
}

int EZCReaderGetId(reader *r)
{
	return r->id;
}

uint32_t EZCReaderGetLastBarcodeFlags(reader *r)
{
	return r->bc_flags;
}

uint32_t EZCReaderGetDataFlags(reader *r)
{
	return r->data_flags;
}

int EZCReaderGetReturnCode(reader *r)
{
	return r->return_code;
}

unsigned char EZCReaderGetLastObjectInfo(reader *r, ObjectInfo *info)
{
	if (!info || !r->objects)
		return set_err(r, !info ? EZC_ERR_INVALID_ARGUMENT : EZC_ERR_EMPTY_MESSAGE, "No object was run");
	*info = r->last;
	return ok(r);
}

/* Decrypts with the internal password where the data says so, else with each added one. */
static int decrypt(reader *r, int internal, const unsigned char *aad, size_t naad, const unsigned char *p, size_t n, buf *out)
{
	int i;

	if (internal && (r->exec_flags & XF_REJECT_INTERNAL_PWD))
		return EZC_ERR_MSG_HAS_INTERNAL_PWD;
	for (i = internal ? -1 : 0; i < (internal ? 0 : r->npwds); i++)
		if (!aes_open(i < 0 ? INTERNAL_PWD : r->pwds[i], aad, naad, p, n, out)) {
			r->good++;
			return 0;
		}
	r->bad++;
	return internal ? EZC_ERR_ENCRYPTION_BAD_INTPWD : EZC_ERR_ENCRYPTION_BAD_PWD;
}

/* Records the object that would run on the device. */
static void run_object(reader *r, int kind, const unsigned char *p, size_t n, int id, int ver)
{
	static const char *names[] = { "", "CMDLINE", "FILE", "EASYXML", "OBJECT" };
	size_t skip = kind == OBJ_CMDLINE ? 4 : 6, len = kind == OBJ_CMDLINE ? n - 4 : (size_t)(p[4] | p[5] << 8);

	memset(&r->last, 0, sizeof r->last);
	r->last.ObjNum = ++r->objects;
	strcpy(r->last.ObjType, names[kind]);
	if (kind == OBJ_RAW)
		snprintf(r->last.ObjDesc, sizeof r->last.ObjDesc, "Object %d version %d, %d bytes", id, ver, (int)n);
	else
		memcpy(r->last.ObjDesc, p + skip, len < sizeof r->last.ObjDesc ? len : sizeof r->last.ObjDesc - 1);
}

static int walk(reader *r, const unsigned char *p, size_t n)
{
	size_t at = 0, len;
	int err = 0;

	while (!err && at < n) {
		const unsigned char *body = p + at + REC_HEADER;
		buf inner = { 0 };
		if (n - at < REC_HEADER || (len = get_u32(p + at + 3)) > n - at - REC_HEADER)
			return EZC_ERR_INVALID_SET_DATA;
		switch (p[at]) {
		case OBJ_CMDLINE: case OBJ_FILE: case OBJ_EASYXML: case OBJ_RAW:
			if ((p[at] == OBJ_CMDLINE && len < 4) || ((p[at] == OBJ_FILE || p[at] == OBJ_EASYXML) && (len < 6 || (size_t)(body[4] | body[5] << 8) > len - 6)))
				return EZC_ERR_INVALID_SET_DATA;
			run_object(r, p[at], body, len, p[at + 1], p[at + 2]);
			break;
		case OBJ_COMPRESSION:
			err = z_unpack(body, len, &inner) ? EZC_ERR_COMPRESSION_CORRUPTION : walk(r, inner.p, inner.n);
			break;
		case OBJ_ENCRYPTION:
			/* a section that no password opens is skipped, unless all must be decrypted */
			err = len ? decrypt(r, body[0], NULL, 0, body + 1, len - 1, &inner) : EZC_ERR_INVALID_SET_DATA;
			if (!err)
				err = walk(r, inner.p, inner.n);
			else if (err != EZC_ERR_INVALID_SET_DATA && !(r->exec_flags & XF_MUST_DECRYPT_ALL) && !(r->data_flags & DF_MUST_DECRYPT_ALL))
				err = 0;
			break;
		case OBJ_FINISH:
			return 0;
		default:
			return EZC_ERR_UNKNOWN_OBJECT_ID;
		}
		buf_free(&inner);
		at += REC_HEADER + len;
	}
	return err;
}

static int process(reader *r, const unsigned char *p, size_t n)
{
	buf plain = { 0 }, raw = { 0 };
	const unsigned char *body = p + MSG_HEADER;
	size_t len = n - MSG_HEADER;
	int err = 0;

	if (n < MSG_HEADER || memcmp(p, MSG_MAGIC, 4))
		return EZC_ERR_INVALID_SET_DATA;
	if (p[4] != MSG_VERSION)
		return EZC_ERR_UNSUPPORTED_DATA_VER;
	r->data_flags = get_u32(p + 9);
	if (p[14]) {
		err = decrypt(r, (r->data_flags & DF_INTERNAL_PWD) != 0, p, MSG_HEADER, body, len, &plain);
		body = plain.p, len = plain.n;
	} else if (!(r->exec_flags & XF_ACCEPT_UNSECURE))
		err = EZC_ERR_NOT_SECURE;
	if (!err && p[13]) {
		err = z_unpack(body, len, &raw) ? EZC_ERR_COMPRESSION_CORRUPTION : 0;
		body = raw.p, len = raw.n;
	}
	if (!err)
		err = walk(r, body, len);
	if (!err && !r->objects)
		err = EZC_ERR_EMPTY_MESSAGE;
	buf_free(&plain);
	buf_free(&raw);
	return err;
}

static const char *describe(int err)
{
	switch (err) {
	case EZC_ERR_INVALID_SET_DATA: return "The data message is corrupt";
	case EZC_ERR_UNSUPPORTED_DATA_VER: return "Unsupported data message version";
	case EZC_ERR_ENCRYPTION_BAD_PWD: return "No password decrypts the message";
	case EZC_ERR_ENCRYPTION_BAD_INTPWD: return "The internal password does not decrypt the message";
	case EZC_ERR_MSG_HAS_INTERNAL_PWD: return "The message uses the internal password";
	case EZC_ERR_NOT_SECURE: return "The message is not encrypted";
	case EZC_ERR_COMPRESSION_CORRUPTION: return "The message does not decompress";
	case EZC_ERR_EMPTY_MESSAGE: return "The message holds no object";
	default: return "Unknown object in the message";
	}
}

/* Runs a data message as received and keeps it for SaveDataMessage. */
static unsigned char run(reader *r, const unsigned char *p, size_t n, uint32_t flags, int *good, int *bad, uint32_t *data_flags)
{
	int err;

	buf_free(&r->msg);
	r->exec_flags = flags;
	r->good = r->bad = r->objects = 0;
	r->data_flags = 0;
	memset(&r->last, 0, sizeof r->last);
	err = buf_put(&r->msg, p, n) ? EZC_ERR_MEMORY_ALLOCATION : process(r, p, n);
	*good = r->good;
	*bad = r->bad;
	*data_flags = r->data_flags;
	r->return_code = err;
	return err ? set_err(r, err, "%s", describe(err)) : ok(r);
}

unsigned char EZCReaderProcessBarcodes(reader *r, uint32_t dwExecutionFlags, int *nGoodDecrypts, int *nBadDecrypts, uint32_t *dwDataFlags)
{
	buf joined = { 0 };
	unsigned char res;
	int i;

	*nGoodDecrypts = *nBadDecrypts = 0;
	*dwDataFlags = 0;
	if (!r->count)
		return set_err(r, r->return_code = EZC_ERR_NOTHING_SCANNED, "No bar code was scanned");
	if (r->have < r->count)
		return set_err(r, r->return_code = EZC_ERR_INCOMPLETE_SET, "%d of %d bar codes are missing", r->count - r->have, r->count);
	for (i = 0; i < r->count; i++)
		if (buf_put(&joined, r->chunks[i].p, r->chunks[i].n - 1))
			return set_err(r, EZC_ERR_MEMORY_ALLOCATION, "Out of memory");
	res = run(r, joined.p, joined.n, dwExecutionFlags, nGoodDecrypts, nBadDecrypts, dwDataFlags);
	buf_free(&joined);
	return res;
}

unsigned char EZCReaderProcessMessageFile(reader *r, const uint16_t *pszFilename, uint32_t dwExecutionFlags, int *nGoodDecrypts, int *nBadDecrypts, uint32_t *dwDataFlags)
{
	buf data = { 0 };
	int err = read_file(pszFilename, &data, EZC_ERR_OPEN_FILE, EZC_ERR_READ_FILE);
	unsigned char res;

	*nGoodDecrypts = *nBadDecrypts = 0;
	*dwDataFlags = 0;
	res = err ? set_err(r, r->return_code = err, "Cannot read the message file")
		: run(r, data.p, data.n, dwExecutionFlags, nGoodDecrypts, nBadDecrypts, dwDataFlags);
	buf_free(&data);
	return res;
}

unsigned char EZCReaderExecuteMessage(reader *r, const unsigned char *pbData, int nDataSize, uint32_t dwExecutionFlags, int *nGoodDecrypts, int *nBadDecrypts, uint32_t *dwDataFlags)
{
	*nGoodDecrypts = *nBadDecrypts = 0;
	*dwDataFlags = 0;
	if (!pbData || nDataSize <= 0)
		return set_err(r, r->return_code = EZC_ERR_INVALID_ARGUMENT, "No message");
	return run(r, pbData, (size_t)nDataSize, dwExecutionFlags, nGoodDecrypts, nBadDecrypts, dwDataFlags);
}

unsigned char EZCReaderSaveDataMessage(reader *r, const uint16_t *pszFilename)
{
	int err;

	if (!r->msg.n)
		return set_err(r, EZC_ERR_NOTHING_SCANNED, "No data message was received");
	err = write_file(pszFilename, r->msg.p, r->msg.n, EZC_ERR_CREATE_FILE, EZC_ERR_WRITE_FILE);
	return err ? set_err(r, err, "Cannot write the file") : ok(r);
}
