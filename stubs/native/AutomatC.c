/* Stand-in for the vendor's AutomatC.dll (OTDR trace analysis, filter, link map), written from its callers in
   014 (AutomatCFunctions.cs, SorAutoAnalyser.cs, SorHandle.cs). It reads SR-4731 SOR files (Map, FxdParams and
   KeyEvents blocks, issue 1 or 2). Analysis and filter keep the events the SOR holds and give the SOR back as it
   came; span totals are the KeyEvents block's end-to-end loss and ORL; the link map (version 2.10) is built from the
   traces' key events (on each node one per wavelength), group index and backscatter; link-map span parameters are
   applied to the JSON given and its span totals recomputed for them. Every handle is an obj, freed by any Free call. */
#define _GNU_SOURCE
#include <locale.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct { uint8_t *data; uint32_t size; uint32_t dir; char *name; } trace;
typedef struct {
    uint8_t *data; uint32_t size;   /* SOR bytes, link-map JSON or a serialized buffer */
    trace *traces; int ntraces;     /* a SOR data group */
    double span[8];                 /* link-map span parameters, in the order of span_keys */
} obj;
typedef struct { double pos, slope, loss, refl, secLen, secLoss; int wl; } kevent;
typedef struct { int wl; double n, bc, e2e, orl; int nev; kevent *ev; } sorinfo;

static const char *span_keys[8] = { "beginCompensatedLoss", "beginIncludesEventLoss", "beginIndex", "beginSubIndex",
                                    "endCompensatedLoss", "endIncludesEventLoss", "endIndex", "endSubIndex" };

static obj *new_obj(const void *data, uint32_t size)
{
    obj *o = calloc(1, sizeof *o);
    o->data = malloc(size + 1);
    memcpy(o->data, data, size);
    o->data[size] = 0;
    o->size = size;
    return o;
}

static void free_obj(obj *o)
{
    if (!o) return;
    for (int i = 0; i < o->ntraces; i++) { free(o->traces[i].data); free(o->traces[i].name); }
    free(o->traces);
    free(o->data);
    free(o);
}

static int rd16(const uint8_t *p) { return (int16_t)(p[0] | p[1] << 8); }
static int32_t rd32(const uint8_t *p) { return (int32_t)(p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24); }

/* Offset of a block's content (past its own name in issue 2) found through the Map block, or -1. */
static long find_block(const uint8_t *d, uint32_t n, const char *name, int *v2)
{
    long p = (*v2 = n >= 4 && !memcmp(d, "Map", 4)) ? 4 : 0;
    if (p + 8 > n) return -1;
    long off = rd32(d + p + 2);
    int blocks = rd16(d + p + 6);
    for (p += 8; blocks-- > 1; ) {
        const uint8_t *e = memchr(d + p, 0, n - p);
        if (!e || e + 7 > d + n) return -1;
        long size = rd32(e + 3), len = e - (d + p);
        if (off < 0 || size < 0) return -1;
        if (!strcmp((const char *)d + p, name) && off + size <= n)
            return *v2 ? (off + len + 1 <= n && !memcmp(d + off, name, len + 1) ? off + len + 1 : -1) : off;
        off += size;
        p += len + 7;
    }
    return -1;
}

/* Wavelength, group index, backscatter and key events (positions in km) of a SOR; 0 if it lacks FxdParams or KeyEvents. */
static int read_sor(const uint8_t *d, uint32_t n, sorinfo *s)
{
    int v2;
    long f = find_block(d, n, "FxdParams", &v2), k = find_block(d, n, "KeyEvents", &v2);
    if (f < 0 || k < 0 || f + 20 > n || k + 2 > n) return 0;
    long pw = f + (v2 ? 16 : 12), pos;
    int npw = rd16(d + pw);
    if (pw + 8 + 10 * npw > n) return 0;
    s->wl = (rd16(d + f + 6) + 5) / 10;
    s->n = rd32(d + pw + 2 + 10 * npw) / 100000.0;
    s->bc = rd16(d + pw + 6 + 10 * npw) / -10.0;
    if ((s->nev = rd16(d + k)) < 0) return 0;
    s->ev = calloc(s->nev + 1, sizeof(kevent));
    long fixed = v2 ? 42 : 22;   /* number, time, slope, loss, reflectance, code, technique (+ 5 markers) */
    pos = k + 2;
    for (int i = 0; i < s->nev; i++) {
        const uint8_t *e = d + pos, *end = pos + fixed < n ? memchr(e + fixed, 0, n - pos - fixed) : NULL;
        if (!end) { free(s->ev); return 0; }
        kevent *ev = s->ev + i;
        ev->pos = rd32(e + 2) * 1e-10 * 299792.458 / (s->n > 0 ? s->n : 1);
        ev->slope = rd16(e + 6) / 1000.0;
        ev->loss = rd16(e + 8) / 1000.0;
        ev->refl = rd32(e + 10) / 1000.0;
        ev->wl = s->wl;
        pos = end - d + 1;
    }
    if (pos + 22 > n) { free(s->ev); return 0; }
    s->e2e = rd32(d + pos) / 1000.0;
    s->orl = (uint16_t)rd16(d + pos + 12) / 1000.0;
    return 1;
}

static int valid_sor(const uint8_t *d, uint32_t n)
{
    int v2;
    return d && find_block(d, n, "FxdParams", &v2) >= 0;
}

/* ---- SOR data: filter, analysis, span totals ---- */

obj *ApplyFilter(const uint8_t *data, uint32_t len) { return valid_sor(data, len) ? new_obj(data, len) : NULL; }
uint8_t *GetSorHandleDataPointer(obj *o) { return o ? o->data : NULL; }
uint32_t GetSorHandleDataLen(obj *o) { return o ? o->size : 0; }
void FreeSorHandle(obj *o) { free_obj(o); }

obj *automatc2_DeserializeSorData(const uint8_t *data, uint32_t len) { return ApplyFilter(data, len); }
obj *automatc2_SerializeSorData(obj *o) { return o ? new_obj(o->data, o->size) : NULL; }
uint32_t automatc2_GetBufferSize(obj *o) { return o ? o->size : 0; }
uint8_t *automatc2_GetBufferPtr(obj *o) { return o ? o->data : NULL; }
void automatc2_FreeObject(obj *o) { free_obj(o); }

static double span_total(obj *o, int orl)
{
    sorinfo s;
    if (!o || !read_sor(o->data, o->size, &s)) return 0;
    free(s.ev);
    return orl ? s.orl : s.e2e;
}
double automatc2_CalcSorDataSpanTotalOrl(obj *o) { return span_total(o, 1); }
double automatc2_CalcSorDataSpanTotalLoss(obj *o) { return span_total(o, 0); }

/* The SOR keeps the events and the span it holds. */
void automatc2_AnalyseSorData(obj *o, uint32_t applyThresholds) { }
void automatc2_AnalyseSorDataEx(obj *o, double eventLoss, double reflectance, double endOfFiber) { }
void automatc2_SetSorDataSpanBeginByPosition(obj *o, double pos, double compensatedLoss, int eventLossIncluded) { }
void automatc2_SetSorDataSpanBeginByIndex(obj *o, uint32_t index, double compensatedLoss, int eventLossIncluded) { }
void automatc2_SetSorDataSpanEndByPosition(obj *o, double pos, double compensatedLoss, int eventLossIncluded) { }
void automatc2_SetSorDataSpanEndByIndex(obj *o, uint32_t index, double compensatedLoss, int eventLossIncluded) { }

/* ---- link map from a group of traces ---- */

obj *MakeSorDataGroup(void) { return calloc(1, sizeof(obj)); }
void FreeSorDataGroup(obj *o) { free_obj(o); }

uint32_t AddTraceToSorDataGroup(obj *g, const uint8_t *data, uint32_t len, uint32_t direction, const char *name)
{
    sorinfo s;
    if (!g || !data || !read_sor(data, len, &s)) return 0;
    free(s.ev);
    g->traces = realloc(g->traces, (g->ntraces + 1) * sizeof(trace));
    trace *t = g->traces + g->ntraces++;
    t->data = malloc(len);
    memcpy(t->data, data, len);
    t->size = len;
    t->dir = direction;
    t->name = strdup(name ? name : "");
    return 1;
}

static void json_str(FILE *f, const char *s)
{
    fputc('"', f);
    for (; *s; s++) {
        if (*s == '"' || *s == '\\') fprintf(f, "\\%c", *s);
        else if ((unsigned char)*s < 0x20) fprintf(f, "\\u%04x", *s);
        else fputc(*s, f);
    }
    fputc('"', f);
}

static int by_pos(const void *a, const void *b)
{
    double d = ((const kevent *)a)->pos - ((const kevent *)b)->pos;
    return (d > 0) - (d < 0);
}

static void write_span(FILE *f, const double *span)
{
    fputs("\"spanParameters\":{", f);
    for (int i = 0; i < 8; i++) {
        fprintf(f, "%s\"%s\":", i ? "," : "", span_keys[i]);
        if (i % 4 == 1) fputs(span[i] != 0 ? "true" : "false", f);
        else fprintf(f, "%.15g", span[i]);
    }
    fputc('}', f);
}

/* Events of all traces placed from end A (a backward trace's positions mirrored about its last event), merged into
   nodes of events within 10 m; a node is a macrobend when its loss grows with the wavelength past the threshold. */
static obj *build_link_map(obj *g, double macrobend)
{
    sorinfo *s = calloc(g->ntraces, sizeof(sorinfo));
    kevent *all = NULL;
    int nall = 0, i, j, k, m, n;
    for (i = 0; i < g->ntraces; i++) {
        read_sor(g->traces[i].data, g->traces[i].size, s + i);
        all = realloc(all, (nall + s[i].nev + 1) * sizeof(kevent));
        for (j = 0; j < s[i].nev; j++, nall++) {   /* the section before each event from A: its lead-in fibre */
            kevent *e = s[i].ev, *lead = g->traces[i].dir ? (j + 1 < s[i].nev ? e + j + 1 : NULL) : (j ? e + j : NULL);
            all[nall] = e[j];
            all[nall].secLen = lead ? lead->pos - lead[-1].pos : 0;
            all[nall].secLoss = lead ? lead->slope * all[nall].secLen : 0;
            if (g->traces[i].dir) all[nall].pos = e[s[i].nev - 1].pos - all[nall].pos;
        }
    }
    qsort(all, nall, sizeof(kevent), by_pos);
    char *text;
    size_t size;
    FILE *f = open_memstream(&text, &size);
    fprintf(f, "{\"analysisParameters\":{\"macrobendLoss\":%.15g},\"nodes\":[", macrobend);
    for (i = 0; i < nall; i = j) {
        int reflective = 0, lo = i, hi = i;
        for (j = i; j < nall && all[j].pos - all[i].pos <= 0.01; j++) {
            reflective |= all[j].refl != 0;
            if (all[j].wl < all[lo].wl) lo = j;
            if (all[j].wl > all[hi].wl) hi = j;
        }
        fprintf(f, "%s{\"events\":[", i ? "," : "");
        for (k = i, n = 0; k < j; k++) {   /* one per wavelength: the node's first of it */
            for (m = i; m < k && all[m].wl != all[k].wl; m++) ;
            if (m == k)
                fprintf(f, "%s{\"loss\":%.15g,\"position\":%.15g,\"reflectance\":%.15g,\"sectionLength\":%.15g,\"sectionLoss\":%.15g,"
                        "\"wavelength\":%d}", n++ ? "," : "", all[k].loss, all[k].pos, all[k].refl, all[k].secLen, all[k].secLoss, all[k].wl);
        }
        fprintf(f, "],\"type\":\"%s\"}", i == 0 ? "linkStart" : j == nall ? "linkEnd"
                : all[hi].wl > all[lo].wl && all[hi].loss - all[lo].loss > macrobend ? "macrobend"
                : reflective ? "connector" : "splice");
    }
    fputs("],\"parameters\":[", f);
    for (i = 0, k = 0; i < g->ntraces; i++) {   /* one per wavelength: its first trace's */
        for (j = 0; j < i && s[j].wl != s[i].wl; j++) ;
        if (j == i)
            fprintf(f, "%s{\"backscatteringCoeff\":%.15g,\"refractiveIndex\":%.15g,\"wavelength\":%d}", k++ ? "," : "",
                    s[i].bc, s[i].n, s[i].wl);
    }
    fputs("],\"sourceTraces\":[", f);
    for (i = 0; i < g->ntraces; i++) {
        fprintf(f, "%s{\"backscatteringCoeff\":%.15g,\"name\":", i ? "," : "", s[i].bc);
        json_str(f, g->traces[i].name);
        fprintf(f, ",\"refractiveIndex\":%.15g,\"totalLoss\":%.15g,\"wavelength\":%d}", s[i].n, s[i].e2e, s[i].wl);
    }
    double span[8] = { 0 };
    fputs("],", f);
    write_span(f, span);
    fputs(",\"spanTotals\":[", f);
    for (i = 0, k = 0; i < g->ntraces; i++) {   /* one per wavelength: the mean of its traces */
        double len = 0, loss = 0, orl = 0;
        int count = 0;
        for (j = 0; j < i && s[j].wl != s[i].wl; j++) ;
        if (j < i) continue;
        for (j = i; j < g->ntraces; j++)
            if (s[j].wl == s[i].wl)
                len += s[j].nev ? s[j].ev[s[j].nev - 1].pos : 0, loss += s[j].e2e, orl += s[j].orl, count++;
        fprintf(f, "%s{\"length\":%.15g,\"loss\":%.15g,\"orl\":%.15g,\"wavelength\":%d}", k++ ? "," : "",
                len / count, loss / count, orl / count, s[i].wl);
    }
    fputs("],\"version\":\"2.10\"}", f);
    fclose(f);
    for (i = 0; i < g->ntraces; i++) free(s[i].ev);
    free(s);
    free(all);
    obj *o = new_obj(text, (uint32_t)size);
    free(text);
    return o;
}

obj *BuildLinkMap(obj *g, double macrobendThreshold)
{
    if (!g || !g->ntraces) return NULL;
    locale_t c = newlocale(LC_NUMERIC_MASK, "C", 0), old = uselocale(c);
    obj *o = build_link_map(g, macrobendThreshold);
    uselocale(old);
    freelocale(c);
    return o;
}

uint32_t GetLinkMapDataSize(obj *o) { return o ? o->size : 0; }

uint32_t ExtractLinkMapData(obj *o, uint8_t *target, uint32_t size)
{
    if (!o || size < o->size) return 0;
    memcpy(target, o->data, o->size);
    return o->size;
}

void FreeLinkMap(obj *o) { free_obj(o); }

/* ---- link-map span parameters (JSON of 004's ApiLinkMap) ---- */

static const char *skip_ws(const char *p) { while (*p == ' ' || *p == '\t' || *p == '\r' || *p == '\n') p++; return p; }

static const char *skip_str(const char *p)
{
    for (p++; *p && *p != '"'; p++)
        if (*p == '\\' && p[1]) p++;
    return *p ? p + 1 : p;
}

static const char *skip_value(const char *p)
{
    int depth = 0;
    if (*p == '"') return skip_str(p);
    if (*p != '{' && *p != '[') {
        while (*p && *p != ',' && *p != '}' && *p != ']') p++;
        return p;
    }
    do {
        if (*p == '"') { p = skip_str(p); continue; }
        depth += (*p == '{' || *p == '[') - (*p == '}' || *p == ']');
        p++;
    } while (*p && depth);
    return p;
}

/* The value of a key (any letter case) of the JSON object at p, its end in *end, the key's quote in *at; NULL if absent. */
static const char *find_key(const char *p, const char *key, const char **end, const char **at)
{
    p = skip_ws(p);
    if (*p != '{') return NULL;
    for (p = skip_ws(p + 1); *p == '"'; ) {
        const char *k = p + 1;
        p = skip_str(p);
        int match = (size_t)(p - k - 1) == strlen(key) && !strncasecmp(k, key, strlen(key));
        p = skip_ws(p);
        if (*p != ':') return NULL;
        const char *v = skip_ws(p + 1);
        p = skip_value(v);
        if (match) { *end = p; if (at) *at = k - 1; return v; }
        p = skip_ws(p);
        if (*p == ',') p = skip_ws(p + 1);
    }
    return NULL;
}

obj *automatc2_DeserializeLinkMapFromJson(const char *json, int len)
{
    const char *end, *span, *v;
    if (!json || len <= 0 || *skip_ws(json) != '{') return NULL;
    obj *o = new_obj(json, (uint32_t)len);
    locale_t c = newlocale(LC_NUMERIC_MASK, "C", 0), old = uselocale(c);
    if ((span = find_key((char *)o->data, "spanParameters", &end, NULL)))
        for (int i = 0; i < 8; i++)
            if ((v = find_key(span, span_keys[i], &end, NULL)))
                o->span[i] = !strncmp(v, "true", 4) ? 1 : strtod(v, NULL);
    uselocale(old);
    freelocale(c);
    return o;
}

obj *automatc2_GetLinkMapSpanParameters(obj *lm)
{
    if (!lm) return NULL;
    obj *span = calloc(1, sizeof(obj));
    memcpy(span->span, lm->span, sizeof span->span);
    return span;
}

void automatc2_SetLinkMapSpanParametersBeginCompensatedLoss(obj *s, double v) { if (s) s->span[0] = v; }
void automatc2_SetLinkMapSpanParametersBeginIncludesEventLoss(obj *s, int v) { if (s) s->span[1] = v != 0; }
void automatc2_SetLinkMapSpanParametersBeginIndex(obj *s, int v) { if (s) s->span[2] = v, s->span[3] = 0; }
void automatc2_SetLinkMapSpanParametersEndCompensatedLoss(obj *s, double v) { if (s) s->span[4] = v; }
void automatc2_SetLinkMapSpanParametersEndIncludesEventLoss(obj *s, int v) { if (s) s->span[5] = v != 0; }
/* A negative end index counts from the end (-1 = last); the JSON holds it as a reverse index (0 = last). */
void automatc2_SetLinkMapSpanParametersEndIndex(obj *s, int v) { if (s) s->span[6] = v < 0 ? -v - 1 : v, s->span[7] = 0; }

int automatc2_SetLinkMapSpanParameters(obj *lm, obj *span)
{
    if (!lm || !span) return 0;
    memcpy(lm->span, span->span, sizeof lm->span);
    return 1;
}

/* The element after the one at p of a JSON array (p at its '[' for the first one), NULL past the last. */
static const char *next_item(const char *p)
{
    p = skip_ws(*p == '[' ? p + 1 : skip_value(p));
    if (*p == ',') p = skip_ws(p + 1);
    return *p && *p != ']' ? p : NULL;
}

static const char *first_item(const char *json, const char *key)
{
    const char *end, *v = find_key(json, key, &end, NULL);
    return v && *v == '[' ? next_item(v) : NULL;
}

static double num(const char *o, const char *key)
{
    const char *end, *v = find_key(o, key, &end, NULL);
    return v ? strtod(v, NULL) : 0;
}

/* Span totals of the span, per wavelength of the source traces: the length between the span's end nodes, the loss of
   the events inside it (an end node's when included, with its compensated loss) and of the fibre, at the attenuation
   the traces' total loss leaves past the link's inner events; the ORL stays the whole link's. */
static void write_totals(FILE *f, const char *json, const double *span)
{
    const char *n, *e, *t, *u;
    int nn = 0, i, k = 0;
    for (n = first_item(json, "nodes"); n; n = next_item(n)) nn++;
    double *pos = calloc(nn + 1, sizeof(double)), *loss = calloc(nn + 1, sizeof(double));
    int b = (int)span[2] < nn ? (int)span[2] : 0, last = nn - 1 - (int)span[6] >= b ? nn - 1 - (int)span[6] : nn - 1;
    fputs("\"spanTotals\":[", f);
    for (t = first_item(json, "sourceTraces"); t && nn; t = next_item(t)) {
        int wl = (int)num(t, "wavelength");
        for (u = first_item(json, "sourceTraces"); u != t && (int)num(u, "wavelength") != wl; u = next_item(u)) ;
        if (u != t) continue;
        double total = 0, count = 0, inner = 0, orl = 0;
        for (u = t; u; u = next_item(u))
            if ((int)num(u, "wavelength") == wl) total += num(u, "totalLoss"), count++;
        for (u = first_item(json, "spanTotals"); u; u = next_item(u))
            if ((int)num(u, "wavelength") == wl) orl = num(u, "orl");
        for (n = first_item(json, "nodes"), i = 0; n; n = next_item(n), i++)
            for (pos[i] = loss[i] = 0, e = first_item(n, "events"); e; e = next_item(e))
                if ((int)num(e, "wavelength") == wl) pos[i] = num(e, "position"), loss[i] += num(e, "loss");
        for (i = 1; i < nn - 1; i++) inner += loss[i];
        double att = pos[nn - 1] > pos[0] ? (total / count - inner) / (pos[nn - 1] - pos[0]) : 0, sum = 0;
        for (i = b + 1; i < last; i++) sum += loss[i];
        if (span[1]) sum += span[0] + loss[b];
        if (span[5] && last > b) sum += span[4] + loss[last];
        fprintf(f, "%s{\"length\":%.15g,\"loss\":%.15g,\"orl\":%.15g,\"wavelength\":%d}", k++ ? "," : "",
                pos[last] - pos[b], sum + att * (pos[last] - pos[b]), orl, wl);
    }
    fputc(']', f);
    free(pos);
    free(loss);
}

/* The JSON given with its top-level member of the key replaced by the one given (added when missing). */
static char *with_member(const char *json, const char *key, const char *member)
{
    const char *end, *at, *last;
    char *text;
    size_t size;
    FILE *f = open_memstream(&text, &size);
    if (find_key(json, key, &end, &at)) {
        fwrite(json, 1, at - json, f);
        fputs(member, f);
        fputs(end, f);
    } else {
        last = strrchr(json, '}');
        fwrite(json, 1, last - json, f);
        if (*skip_ws(strchr(json, '{') + 1) != '}') fputc(',', f);
        fputs(member, f);
        fputs(last, f);
    }
    fclose(f);
    return text;
}

/* The JSON given with its top-level spanParameters and spanTotals written anew for the span set (added when missing). */
obj *automatc2_SerializeLinkMapToJson(obj *lm)
{
    if (!lm) return NULL;
    char *span, *totals;
    size_t size;
    locale_t c = newlocale(LC_NUMERIC_MASK, "C", 0), old = uselocale(c);
    FILE *f = open_memstream(&span, &size);
    write_span(f, lm->span);
    fclose(f);
    f = open_memstream(&totals, &size);
    write_totals(f, (char *)lm->data, lm->span);
    fclose(f);
    char *with_span = with_member((char *)lm->data, "spanParameters", span), *text = with_member(with_span, "spanTotals", totals);
    uselocale(old);
    freelocale(c);
    obj *o = new_obj(text, (uint32_t)strlen(text));
    free(span);
    free(totals);
    free(with_span);
    free(text);
    return o;
}
