/* Stand-in for the native library EZConfigW32, written for Linux and Mono: the writer
 * (EZCWriter*), which composes a data message and cuts it into bar codes. See ../../README.md. */
#include "common.h"

#include <stdlib.h>
#include <string.h>
#include <zlib.h>

#define BC_LOWER 100
#define BC_UPPER 1500

typedef struct {
	int kind, id, ver, count, level;
	char *pwd;
	buf body;
} wobj;

typedef struct {
	ezc_base b;
	uint32_t data_flags, bc_flags;
	int id, compression, encryption, max_size, forced;
	char *pwd;
	wobj *objs;
	int nobjs;
	/* the message as last built, and its bar codes; valid while built is set */
	int built, nbcs;
	buf msg, bcs;
} writer;

static void invalidate(writer *w)
{
	w->built = 0;
	w->nbcs = 0;
	buf_free(&w->msg);
	buf_free(&w->bcs);
}

static void clear_objects(writer *w)
{
	int i;
	for (i = 0; i < w->nobjs; i++) {
		free(w->objs[i].pwd);
		buf_free(&w->objs[i].body);
	}
	free(w->objs);
	w->objs = NULL;
	w->nobjs = 0;
	invalidate(w);
}

static wobj *add(writer *w, int kind)
{
	wobj *o = realloc(w->objs, (w->nobjs + 1) * sizeof *o);
	if (!o)
		return NULL;
	w->objs = o;
	o += w->nobjs++;
	memset(o, 0, sizeof *o);
	o->kind = kind;
	invalidate(w);
	return o;
}

static void drop_last(writer *w)
{
	buf_free(&w->objs[--w->nobjs].body);
}

void *EZCWriterOpen(uint32_t dwDataFlags, uint32_t dwBarcodeFlags, int nId)
{
	writer *w = handle_open(sizeof *w, KIND_WRITER);
	if (w) {
		w->data_flags = dwDataFlags;
		w->bc_flags = dwBarcodeFlags;
		w->id = nId;
		w->compression = -1;
		w->encryption = 1;
		w->max_size = BC_UPPER;
	}
	return w;
}

void EZCWriterClose(void *h)
{
	if (is_kind(h, KIND_WRITER)) {
		clear_objects(h);
		free(((writer *)h)->pwd);
		handle_close(h);
	}
}

HANDLE_ENTRIES(EZCWriter)

unsigned char EZCWriterClear(writer *w)
{
	clear_objects(w);
	return ok(w);
}

/* Appends the record of object *i, with the objects a section covers, and moves *i past them. */
static int serialize(writer *w, int *i, buf *out)
{
	wobj *o = &w->objs[(*i)++];
	buf inner = { 0 }, sealed = { 0 };
	unsigned char rec[REC_HEADER] = { (unsigned char)o->kind, (unsigned char)o->id, (unsigned char)o->ver };
	int k, err = 0;

	if (o->kind != OBJ_COMPRESSION && o->kind != OBJ_ENCRYPTION) {
		put_u32(rec + 3, (uint32_t)o->body.n);
		return buf_put(out, rec, REC_HEADER) || buf_put(out, o->body.p, o->body.n);
	}
	for (k = 0; k < o->count && *i < w->nobjs && !err; k++)
		err = serialize(w, i, &inner);
	if (!err && o->kind == OBJ_COMPRESSION)
		err = z_pack(o->level, inner.p, inner.n, &sealed);
	else if (!err) {
		unsigned char internal = !o->pwd;
		err = buf_put(&sealed, &internal, 1) || aes_seal(o->pwd ? o->pwd : INTERNAL_PWD, NULL, 0, inner.p, inner.n, &sealed);
	}
	put_u32(rec + 3, (uint32_t)sealed.n);
	err = err || buf_put(out, rec, REC_HEADER) || buf_put(out, sealed.p, sealed.n);
	buf_free(&inner);
	buf_free(&sealed);
	return err;
}

/* Builds the data message and its bar codes once per change. */
static int build(writer *w)
{
	buf body = { 0 }, packed = { 0 };
	unsigned char hdr[MSG_HEADER], finish[REC_HEADER] = { OBJ_FINISH };
	uint32_t flags = w->data_flags;
	size_t chunk, at, n;
	int i, err = 0;

	if (w->built)
		return 1;
	for (i = 0; i < w->nobjs && !err;) {
		flags |= w->objs[i].kind == OBJ_COMPRESSION ? DF_COMPRESS_PARTIAL : 0;
		flags |= w->objs[i].kind == OBJ_ENCRYPTION ? DF_ENCRYPT_PARTIAL : 0;
		err = serialize(w, &i, &body);
	}
	if (!err && w->nobjs && !(w->data_flags & DF_DONTFINISH))
		err = buf_put(&body, finish, REC_HEADER);
	flags |= !w->encryption ? DF_UNSECURE_MODE : !w->pwd ? DF_INTERNAL_PWD : 0;
	memcpy(hdr, MSG_MAGIC, 4);
	hdr[4] = MSG_VERSION;
	put_u32(hdr + 5, (uint32_t)w->id);
	put_u32(hdr + 9, flags);
	/* compressed only when that makes the body smaller */
	hdr[13] = !err && w->compression != 0 && !z_pack(w->compression, body.p, body.n, &packed) && packed.n < body.n;
	hdr[14] = (unsigned char)w->encryption;
	if (hdr[13]) {
		buf_free(&body);
		body = packed;
		packed = (buf){ 0 };
	}
	if (w->nobjs && !err) {
		err = buf_put(&w->msg, hdr, MSG_HEADER)
			|| (w->encryption ? aes_seal(w->pwd ? w->pwd : INTERNAL_PWD, hdr, MSG_HEADER, body.p, body.n, &w->msg)
				: buf_put(&w->msg, body.p, body.n));
	}
	buf_free(&body);
	buf_free(&packed);
	if (err) {
		invalidate(w);
		return set_err(w, EZC_ERR_MEMORY_ALLOCATION, "Cannot build the message");
	}
	/* bar codes: MaxBarcodeSize at most, header included, or ForcedNumberOfBarcodes equal parts */
	n = w->msg.n;
	chunk = w->forced > 0 ? (n + w->forced - 1) / w->forced : (size_t)w->max_size - BC_HEADER;
	w->nbcs = !n ? 0 : w->forced > 0 ? w->forced : (int)((n + chunk - 1) / chunk);
	if (w->nbcs > 0xffff) {
		invalidate(w);
		return set_err(w, EZC_ERR_INVALID_ARGUMENT, "The message needs more than 65535 bar codes");
	}
	for (i = 0, at = 0; i < w->nbcs; i++, at += chunk) {
		size_t len = at >= n ? 0 : n - at < chunk ? n - at : chunk;
		unsigned char bc[BC_HEADER];
		memcpy(bc, BC_MAGIC, 4);
		put_u32(bc + 4, (uint32_t)w->id);
		put_u32(bc + 8, w->bc_flags);
		bc[12] = (unsigned char)i, bc[13] = (unsigned char)(i >> 8);
		bc[14] = (unsigned char)w->nbcs, bc[15] = (unsigned char)(w->nbcs >> 8);
		put_u32(bc + 16, (uint32_t)crc32(0, len ? w->msg.p + at : NULL, (unsigned)len));
		if (buf_u32(&w->bcs, (uint32_t)(BC_HEADER + len)) || buf_put(&w->bcs, bc, BC_HEADER) || buf_put(&w->bcs, w->msg.p + at, len)) {
			invalidate(w);
			return set_err(w, EZC_ERR_MEMORY_ALLOCATION, "Cannot build the bar codes");
		}
	}
	w->built = 1;
	return 1;
}

/* The stored bar codes are each a u32 size and the bytes. */
static unsigned char *barcode(writer *w, int nIndex, size_t *n)
{
	unsigned char *p;
	int i;

	if (!build(w))
		return NULL;
	if (nIndex < 0 || nIndex >= w->nbcs) {
		set_err(w, EZC_ERR_INVALID_ARGUMENT, "Bar code %d does not exist (%d bar codes)", nIndex, w->nbcs);
		return NULL;
	}
	for (p = w->bcs.p, i = 0; i < nIndex; i++)
		p += 4 + get_u32(p);
	*n = get_u32(p);
	return p + 4;
}

int writer_barcode(void *h, int nIndex, const unsigned char **p, size_t *n)
{
	return is_kind(h, KIND_WRITER) && (*p = barcode(h, nIndex, n)) != NULL;
}

int EZCWriterGetDataSize(writer *w)
{
	return build(w) ? (int)w->msg.n : 0;
}

int EZCWriterGetNumberOfBarcodes(writer *w)
{
	return build(w) ? w->nbcs : 0;
}

int EZCWriterGetBarcodeSize(writer *w, int nIndex)
{
	size_t n = 0;
	return barcode(w, nIndex, &n) ? (int)n : 0;
}

unsigned char EZCWriterGetBarcode(writer *w, int nIndex, unsigned char *pbData, int *nSize)
{
	size_t n;
	unsigned char *p = barcode(w, nIndex, &n);

	if (!p)
		return 0;
	if (pbData && *nSize < (int)n)
		return set_err(w, EZC_ERR_INVALID_ARGUMENT, "The buffer holds %d bytes, the bar code %d", *nSize, (int)n);
	if (pbData)
		memcpy(pbData, p, n);
	*nSize = (int)n;
	return ok(w);
}

static unsigned char save(writer *w, const uint16_t *path, const unsigned char *p, size_t n)
{
	int err = write_file(path, p, n, EZC_ERR_CREATE_FILE, EZC_ERR_WRITE_FILE);
	return err ? set_err(w, err, "Cannot write the file") : ok(w);
}

unsigned char EZCWriterSaveBarcode(writer *w, int nIndex, const uint16_t *pszFilename)
{
	size_t n;
	unsigned char *p = barcode(w, nIndex, &n);
	return p ? save(w, pszFilename, p, n) : 0;
}

unsigned char EZCWriterSaveDataMsg(writer *w, const uint16_t *pszFilename)
{
	return build(w) ? save(w, pszFilename, w->msg.p, w->msg.n) : 0;
}

#define GETTER(Name, type, field) type EZCWriterGet##Name(writer *w) { return w->field; }
GETTER(DataFlags, uint32_t, data_flags)
GETTER(BarcodeFlags, uint32_t, bc_flags)
GETTER(Id, int, id)
GETTER(Compression, int, compression)
GETTER(ForcedNumberOfBarcodes, int, forced)
GETTER(MaxBarcodeSize, int, max_size)
GETTER(NumberOfObjects, int, nobjs)

unsigned char EZCWriterGetEncryption(writer *w)
{
	return (unsigned char)w->encryption;
}

int EZCWriterGetBarcodeSize_LowerBound(writer *w)
{
	(void)w;
	return BC_LOWER;
}

int EZCWriterGetBarcodeSize_UpperBound(writer *w)
{
	(void)w;
	return BC_UPPER;
}

/* Every setting change rebuilds the message on the next read. */
static unsigned char set_int(writer *w, int *field, int value, int low, int high, const char *name)
{
	if (value < low || value > high)
		return set_err(w, EZC_ERR_INVALID_ARGUMENT, "%s %d is outside %d..%d", name, value, low, high);
	*field = value;
	invalidate(w);
	return ok(w);
}

#define SETTER(Name, type, field) \
	unsigned char EZCWriterSet##Name(writer *w, type value) { w->field = value; invalidate(w); return ok(w); }
SETTER(DataFlags, uint32_t, data_flags)
SETTER(BarcodeFlags, uint32_t, bc_flags)
SETTER(Id, int, id)

unsigned char EZCWriterSetCompression(writer *w, int nCompressionLevel)
{
	return set_int(w, &w->compression, nCompressionLevel, -1, 9, "Compression level");
}

unsigned char EZCWriterSetEncryption(writer *w, unsigned char fEnable)
{
	return set_int(w, &w->encryption, fEnable != 0, 0, 1, "Encryption");
}

unsigned char EZCWriterSetMaxBarcodeSize(writer *w, int nMaxSize)
{
	return set_int(w, &w->max_size, nMaxSize, BC_LOWER, BC_UPPER, "Bar code size");
}

unsigned char EZCWriterSetForcedNumberOfBarcodes(writer *w, int nNumberOfBarcodes)
{
	return set_int(w, &w->forced, nNumberOfBarcodes, 0, 0xffff, "Number of bar codes");
}

/* An empty password means the internal one. */
static char *password(const uint16_t *s)
{
	char *p = u16to8(s);
	if (p && !*p) {
		free(p);
		p = NULL;
	}
	return p;
}

unsigned char EZCWriterSetEncryptionPwd(writer *w, const uint16_t *pszPassword)
{
	free(w->pwd);
	w->pwd = password(pszPassword);
	invalidate(w);
	return ok(w);
}

/* Body of a command line, file or EasyXml object: flags, remote path (u16 length), content. */
static unsigned char add_content(writer *w, int kind, uint32_t flags, const char *remote, const void *p, size_t n)
{
	size_t len = remote ? strlen(remote) : 0;
	unsigned char l[2] = { (unsigned char)len, (unsigned char)(len >> 8) };
	wobj *o;

	if ((kind != OBJ_CMDLINE && (!len || len > 0xffff)) || (!p && n))
		return set_err(w, EZC_ERR_INVALID_ARGUMENT, "Missing remote path or content");
	if (!(o = add(w, kind)))
		return set_err(w, EZC_ERR_MEMORY_ALLOCATION, "Out of memory");
	if (buf_u32(&o->body, flags) || (kind != OBJ_CMDLINE && buf_put(&o->body, l, 2)) || buf_put(&o->body, remote, len) || buf_put(&o->body, p, n)) {
		drop_last(w);
		return set_err(w, EZC_ERR_MEMORY_ALLOCATION, "Out of memory");
	}
	return ok(w);
}

unsigned char EZCWriterAddCommandLine(writer *w, const uint16_t *pszCommandLine, uint32_t dwCmdLineFlags)
{
	char *cmd = u16to8(pszCommandLine);
	unsigned char res = cmd && *cmd ? add_content(w, OBJ_CMDLINE, dwCmdLineFlags, NULL, cmd, strlen(cmd))
		: set_err(w, EZC_ERR_INVALID_ARGUMENT, "Empty command line");
	free(cmd);
	return res;
}

static unsigned char add_local(writer *w, int kind, const uint16_t *local, const uint16_t *remote, uint32_t flags, int simplify);

unsigned char EZCWriterAddFile(writer *w, const uint16_t *pszLocalPath, const uint16_t *pszRemotePath, uint32_t dwFileFlags)
{
	return add_local(w, OBJ_FILE, pszLocalPath, pszRemotePath, dwFileFlags, 0);
}

unsigned char EZCWriterAddFile2(writer *w, const unsigned char *pBuffer, int nSize, const uint16_t *pszRemotePath, uint32_t dwFileFlags)
{
	char *remote = u16to8(pszRemotePath);
	unsigned char res = nSize >= 0 ? add_content(w, OBJ_FILE, dwFileFlags, remote, pBuffer, (size_t)nSize)
		: set_err(w, EZC_ERR_INVALID_ARGUMENT, "Negative size");
	free(remote);
	return res;
}

/* Simplify drops the white space that stands alone between two tags. */
static unsigned char add_xml(writer *w, const char *remote, const char *xml, size_t n, uint32_t flags, int simplify)
{
	char *out = malloc(n + 1);
	size_t i, o = 0, k;
	unsigned char res;

	if (!out)
		return set_err(w, EZC_ERR_MEMORY_ALLOCATION, "Out of memory");
	for (i = 0; i < n; i++) {
		out[o++] = xml[i];
		if (simplify && xml[i] == '>') {
			for (k = i + 1; k < n && strchr(" \t\r\n", xml[k]) && xml[k]; k++)
				;
			if (k < n && xml[k] == '<')
				i = k - 1;
		}
	}
	res = o ? add_content(w, OBJ_EASYXML, flags, remote, out, o) : set_err(w, EZC_ERR_INVALID_ARGUMENT, "Empty EasyXml");
	free(out);
	return res;
}

static unsigned char add_local(writer *w, int kind, const uint16_t *local, const uint16_t *remote, uint32_t flags, int simplify)
{
	buf data = { 0 };
	char *path = u16to8(remote);
	int err = local ? read_file(local, &data, EZC_ERR_OPEN_FILE, EZC_ERR_READ_FILE) : EZC_ERR_INVALID_ARGUMENT;
	unsigned char res = err ? set_err(w, err, "Cannot read the local file")
		: kind == OBJ_FILE ? add_content(w, kind, flags, path, data.p, data.n)
		: add_xml(w, path, (const char *)data.p, data.n, flags, simplify);
	buf_free(&data);
	free(path);
	return res;
}

unsigned char EZCWriterAddEasyXml(writer *w, const uint16_t *pszLocalPath, const uint16_t *pszRemotePath, uint32_t dwEasyXmlFlags, unsigned char fSimplify)
{
	return add_local(w, OBJ_EASYXML, pszLocalPath, pszRemotePath, dwEasyXmlFlags, fSimplify);
}

unsigned char EZCWriterAddEasyXmlText(writer *w, const uint16_t *pXmlText, const uint16_t *pszRemotePath, uint32_t dwEasyXmlFlags, unsigned char fSimplify)
{
	char *xml = u16to8(pXmlText), *remote = u16to8(pszRemotePath);
	unsigned char res = add_xml(w, remote, xml ? xml : "", xml ? strlen(xml) : 0, dwEasyXmlFlags, fSimplify);
	free(xml);
	free(remote);
	return res;
}

unsigned char EZCWriterAddObject(writer *w, int ObjID, int ObjVer, const unsigned char *pBody, int nBodySize)
{
	wobj *o;

	if (ObjID < 0 || ObjID > 255 || ObjVer < 0 || ObjVer > 255 || nBodySize < 0 || (!pBody && nBodySize))
		return set_err(w, EZC_ERR_INVALID_ARGUMENT, "Invalid object");
	if (!(o = add(w, OBJ_RAW)))
		return set_err(w, EZC_ERR_MEMORY_ALLOCATION, "Out of memory");
	o->id = ObjID;
	o->ver = ObjVer;
	if (buf_put(&o->body, pBody, (size_t)nBodySize)) {
		drop_last(w);
		return set_err(w, EZC_ERR_MEMORY_ALLOCATION, "Out of memory");
	}
	return ok(w);
}

static unsigned char add_section(writer *w, int kind, int level, const uint16_t *pwd, int nObjects)
{
	wobj *o;

	if (nObjects < 1 || level < -1 || level > 9)
		return set_err(w, EZC_ERR_INVALID_ARGUMENT, "A section covers 1 object or more, at level -1..9");
	if (!(o = add(w, kind)))
		return set_err(w, EZC_ERR_MEMORY_ALLOCATION, "Out of memory");
	o->count = nObjects;
	o->level = level;
	o->pwd = password(pwd);
	return ok(w);
}

unsigned char EZCWriterAddCompression(writer *w, int nCompLevel, int nObjects)
{
	return add_section(w, OBJ_COMPRESSION, nCompLevel, NULL, nObjects);
}

unsigned char EZCWriterAddEncryption(writer *w, const uint16_t *szPassword, int nObjects)
{
	return add_section(w, OBJ_ENCRYPTION, 0, szPassword, nObjects);
}
