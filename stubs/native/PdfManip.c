/* Stand-in for PdfManip.dll (a PDF's embedded files), written from its caller 014 PdfManip.cs. It reads a classic
   PDF (objects in the open, xref table): an attachment is an object whose dictionary has /EF naming an uncompressed
   embedded-file stream, its name the /F (else /UF) string. The serialized document is the PDF rewritten without the
   objects of the removed attachments (references to them read as null), with a new xref table. */
#define _GNU_SOURCE
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { long num, gen, start, end, dict_end, data, length; int removed; } pobj;
typedef struct { char *name; pobj *spec, *file; } attach;
typedef struct { uint8_t *pdf; long size; pobj *objs; int nobj; attach *att; int natt, nremoved; } doc;
typedef struct { uint8_t *data; uint32_t size; } buffer;

static pobj *find_obj(doc *d, long num)
{
    for (int i = d->nobj - 1; i >= 0; i--)
        if (d->objs[i].num == num) return d->objs + i;
    return NULL;
}

/* A key of an object's dictionary (not a longer name that starts with it); NULL if absent. */
static const char *dict_key(doc *d, pobj *o, const char *from, const char *key)
{
    const char *end = (char *)d->pdf + o->dict_end;
    size_t len = strlen(key);
    for (const char *p = from ? from : (char *)d->pdf + o->start; p < end && (p = memmem(p, end - p, key, len)); p += len)
        if (p + len < end && !isalnum((unsigned char)p[len])) return p + len;
    return NULL;
}

/* The number of the object an "N G R" after the key refers to, 0 if none. */
static long dict_ref(doc *d, pobj *o, const char *from, const char *key)
{
    const char *p = dict_key(d, o, from, key);
    long num = p ? strtol(p, NULL, 10) : 0;
    return num > 0 && p[strspn(p, " 0123456789\r\n")] == 'R' ? num : 0;
}

/* A literal string after the key (its first such use) as UTF-8, PDFDocEncoding read as Latin-1. */
static char *dict_string(doc *d, pobj *o, const char *key)
{
    const char *p = NULL, *end = (char *)d->pdf + o->dict_end;
    while ((p = dict_key(d, o, p, key)) && *(p += strspn(p, " \r\n")) != '(') ;
    if (!p || p >= end) return NULL;
    char *s = malloc(2 * (end - p) + 1), *q = s;
    for (int depth = 1; ++p < end; ) {
        int c = (unsigned char)*p;
        if (c == '\\' && p + 1 < end) c = (unsigned char)*++p;
        else if ((depth += (c == '(') - (c == ')')) == 0) break;
        if (c >= 0x80) *q++ = 0xC0 | c >> 6, c = 0x80 | (c & 0x3F);
        *q++ = c;
    }
    *q = 0;
    return s;
}

/* The integer an object holds, found by its header "N 0 obj"; -1 if absent. */
static long object_int(doc *d, long num)
{
    char pat[32], *pdf = (char *)d->pdf;
    int len = snprintf(pat, sizeof pat, "%ld 0 obj", num);
    for (char *p = pdf; (p = memmem(p, pdf + d->size - p, pat, len)); p += len)
        if (p == pdf || p[-1] == '\n' || p[-1] == '\r') return strtol(p + len, NULL, 10);
    return -1;
}

/* Objects "N G obj ... endobj" at line starts, streams skipped by their /Length. */
static void read_objects(doc *d)
{
    char *pdf = (char *)d->pdf, *p = pdf, *end = pdf + d->size, *e;
    for (; p < end; p++) {
        if ((p > pdf && p[-1] != '\n' && p[-1] != '\r') || !isdigit((unsigned char)*p)) continue;
        long num = strtol(p, &e, 10), gen = strtol(e, &e, 10);
        while (e < end && isspace((unsigned char)*e)) e++;
        if (e + 3 > end || memcmp(e, "obj", 3)) continue;
        d->objs = realloc(d->objs, (d->nobj + 1) * sizeof(pobj));
        pobj *o = memset(d->objs + d->nobj++, 0, sizeof(pobj));
        o->num = num, o->gen = gen, o->start = p - pdf;
        char *endobj = memmem(e, end - e, "endobj", 6), *stream = memmem(e, (endobj ? endobj : end) - e, "stream", 6);
        o->dict_end = (endobj ? endobj : end) - pdf;
        if (stream) {
            o->dict_end = stream - pdf;
            o->data = stream + 6 - pdf + (stream[6] == '\r') + (stream[6 + (stream[6] == '\r')] == '\n');
            const char *len = dict_key(d, o, NULL, "/Length");
            long ref = dict_ref(d, o, NULL, "/Length");
            o->length = ref ? object_int(d, ref) : len ? strtol(len, NULL, 10) : -1;
            if (o->length < 0 || o->data + o->length > d->size) { d->nobj--; continue; }
            endobj = memmem(pdf + o->data + o->length, end - pdf - o->data - o->length, "endobj", 6);
        }
        o->end = (endobj ? endobj + 6 : end) - pdf;
        p = pdf + o->end - 1;
    }
}

void *PdfManip_ParsePdfFile(const uint8_t *data, uint32_t len)
{
    if (!data || len < 8 || memcmp(data, "%PDF-", 5)) return NULL;
    doc *d = calloc(1, sizeof *d);
    d->pdf = malloc(len + 1);
    memcpy(d->pdf, data, len);
    d->pdf[len] = 0;
    d->size = len;
    read_objects(d);
    for (int i = 0; i < d->nobj; i++) {
        pobj *o = d->objs + i, *file;
        const char *ef = dict_key(d, o, NULL, "/EF");
        if (!ef || !(file = find_obj(d, dict_ref(d, o, ef, "/F"))) || !file->data || dict_key(d, file, NULL, "/Filter")) continue;
        char *name = dict_string(d, o, "/F");
        if (!name) name = dict_string(d, o, "/UF");
        d->att = realloc(d->att, (d->natt + 1) * sizeof(attach));
        d->att[d->natt++] = (attach){ name ? name : strdup(""), o, file };
    }
    return d;
}

void PdfManip_FreePdfDocument(doc *d)
{
    if (!d) return;
    for (int i = 0; i < d->natt; i++) free(d->att[i].name);
    free(d->att);
    free(d->objs);
    free(d->pdf);
    free(d);
}

uint32_t PdfManip_GetEmbeddedFilesNum(doc *d) { return d ? d->natt : 0; }
const char *PdfManip_GetEmbeddedFileName(doc *d, uint32_t i) { return d && i < (uint32_t)d->natt ? d->att[i].name : NULL; }
uint32_t PdfManip_GetEmbeddedFileSize(doc *d, uint32_t i) { return d && i < (uint32_t)d->natt ? d->att[i].file->length : 0; }

uint32_t PdfManip_ExtractEmbeddedFile(doc *d, uint32_t i, uint8_t *target, uint32_t size)
{
    if (!d || i >= (uint32_t)d->natt || size < d->att[i].file->length) return 0;
    memcpy(target, d->pdf + d->att[i].file->data, d->att[i].file->length);
    return d->att[i].file->length;
}

uint32_t PdfManip_RemoveEmbeddedFile(doc *d, uint32_t i)
{
    if (!d || i >= (uint32_t)d->natt) return 0;
    d->att[i].spec->removed = d->att[i].file->removed = 1;
    d->nremoved++;
    free(d->att[i].name);
    memmove(d->att + i, d->att + i + 1, (d->natt - i - 1) * sizeof(attach));
    d->natt--;
    return 1;
}

/* The PDF unchanged when nothing was removed; else its header, kept objects, a new xref table and the last trailer
   (without /Prev). */
buffer *PdfManip_SerializeDocument(doc *d)
{
    if (!d) return NULL;
    buffer *b = calloc(1, sizeof *b);
    char *text, *pdf = (char *)d->pdf, *trailer = NULL, *startxref, *prev;
    size_t size;
    for (char *p = pdf; (p = memmem(p, pdf + d->size - p, "trailer", 7)); p += 7) trailer = p;
    if (!d->nremoved || !d->nobj || !trailer || !(startxref = memmem(trailer, pdf + d->size - trailer, "startxref", 9))) {
        if (d->nremoved) { free(b); return NULL; }
        b->data = malloc(d->size);
        memcpy(b->data, pdf, b->size = d->size);
        return b;
    }
    long max = 0, *offsets, *gens;
    for (int i = 0; i < d->nobj; i++) if (d->objs[i].num > max) max = d->objs[i].num;
    offsets = calloc(max + 1, sizeof(long));
    gens = calloc(max + 1, sizeof(long));
    FILE *f = open_memstream(&text, &size);
    fwrite(pdf, 1, d->objs[0].start, f);
    for (int i = 0; i < d->nobj; i++) {
        pobj *o = d->objs + i;
        if (o->removed) { offsets[o->num] = 0; continue; }
        offsets[o->num] = ftell(f);
        gens[o->num] = o->gen;
        fwrite(pdf + o->start, 1, o->end - o->start, f);
        fputc('\n', f);
    }
    long xref = ftell(f);
    fprintf(f, "xref\n0 %ld\n0000000000 65535 f\r\n", max + 1);
    for (long n = 1; n <= max; n++)
        if (offsets[n]) fprintf(f, "%010ld %05ld n\r\n", offsets[n], gens[n]);
        else fputs("0000000000 00001 f\r\n", f);
    if ((prev = memmem(trailer, startxref - trailer, "/Prev", 5)))
        for (memset(prev, ' ', 5), prev += 5; isspace((unsigned char)*prev) || isdigit((unsigned char)*prev); ) *prev++ = ' ';
    fwrite(trailer, 1, startxref - trailer, f);
    fprintf(f, "startxref\n%ld\n%%%%EOF\n", xref);
    fclose(f);
    free(offsets);
    free(gens);
    b->data = (uint8_t *)text;
    b->size = size;
    return b;
}

uint32_t PdfManip_GetBufferSize(buffer *b) { return b ? b->size : 0; }

uint32_t PdfManip_ExtractBufferData(buffer *b, uint8_t *target, uint32_t size)
{
    if (!b || size < b->size) return 0;
    memcpy(target, b->data, b->size);
    return b->size;
}

void PdfManip_FreeBuffer(buffer *b)
{
    if (b) free(b->data);
    free(b);
}
