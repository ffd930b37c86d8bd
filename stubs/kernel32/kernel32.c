/* Stand-in for the INI profile API of Windows' Kernel32.DLL, which Mono lacks:
   GetPrivateProfileStringW and WritePrivateProfileStringW as IniFile declares them, with UTF-16
   strings and a 64-bit return for the write. The path is used exactly as given. A file that starts
   with the FF FE mark is UTF-16LE; any other is 8-bit text, a byte a character. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

typedef uint16_t wchar16;

/* A key's line is [line, end), its value [value, end), both trimmed. */
struct entry { int section, key; size_t line, value, end, insert; };

static size_t wlen(const wchar16 *s)
{
    size_t n = 0;
    while (s && s[n])
        n++;
    return n;
}

static char *utf8(const wchar16 *s)
{
    size_t n = wlen(s), o = 0;
    char *out = malloc(n * 3 + 1);
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) {
            out[o++] = c;
        } else if (c < 0x800) {
            out[o++] = 0xC0 | c >> 6;
            out[o++] = 0x80 | (c & 0x3F);
        } else if (c < 0x10000) {
            out[o++] = 0xE0 | c >> 12;
            out[o++] = 0x80 | (c >> 6 & 0x3F);
            out[o++] = 0x80 | (c & 0x3F);
        } else {
            out[o++] = 0xF0 | c >> 18;
            out[o++] = 0x80 | (c >> 12 & 0x3F);
            out[o++] = 0x80 | (c >> 6 & 0x3F);
            out[o++] = 0x80 | (c & 0x3F);
        }
    }
    out[o] = 0;
    return out;
}

/* The file's characters, without the FF FE mark; NULL when it can't be read. */
static wchar16 *load(const char *path, size_t *n, int *wide)
{
    FILE *f = fopen(path, "rb");
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    fseek(f, 0, SEEK_SET);
    unsigned char *raw = malloc(size > 0 ? size : 1);
    size = fread(raw, 1, size > 0 ? size : 0, f);
    fclose(f);
    *wide = size >= 2 && raw[0] == 0xFF && raw[1] == 0xFE;
    *n = *wide ? (size_t)(size - 2) / 2 : (size_t)size;
    wchar16 *text = malloc((*n + 1) * sizeof *text);
    for (size_t i = 0; i < *n; i++)
        text[i] = *wide ? raw[2 + 2 * i] | raw[3 + 2 * i] << 8 : raw[i];
    free(raw);
    return text;
}

static int space(wchar16 c)
{
    return c == ' ' || c == '\t' || c == '\r';
}

/* Narrows [*b, *z) to leave out the white space at both ends. */
static void trim(const wchar16 *t, size_t *b, size_t *z)
{
    while (*b < *z && space(t[*b]))
        (*b)++;
    while (*z > *b && space(t[*z - 1]))
        (*z)--;
}

static int same(const wchar16 *a, size_t len, const wchar16 *b)
{
    if (wlen(b) != len)
        return 0;
    for (size_t i = 0; i < len; i++) {
        wchar16 x = a[i] >= 'A' && a[i] <= 'Z' ? a[i] + 32 : a[i];
        wchar16 y = b[i] >= 'A' && b[i] <= 'Z' ? b[i] + 32 : b[i];
        if (x != y)
            return 0;
    }
    return 1;
}

/* Finds the key in the first [section] of that name, both matched case-insensitively. insert is
   where a new key goes: after the section's last line that isn't blank. */
static struct entry find(const wchar16 *t, size_t n, const wchar16 *section, const wchar16 *key)
{
    struct entry e = { 0 };
    int inside = 0;
    for (size_t p = 0; p < n;) {
        size_t b = p, z = p;
        while (z < n && t[z] != '\n')
            z++;
        size_t next = z < n ? z + 1 : n;
        trim(t, &b, &z);
        if (b < z && t[b] == '[') {
            size_t sb = b + 1, sz = sb;
            while (sz < z && t[sz] != ']')
                sz++;
            trim(t, &sb, &sz);
            inside = !e.section && same(t + sb, sz - sb, section);
            if (inside) {
                e.section = 1;
                e.insert = next;
            }
        } else if (inside && b < z) {
            size_t eq = b;
            e.insert = next;
            while (eq < z && t[eq] != '=')
                eq++;
            size_t kb = b, kz = eq, v = eq + 1, vz = z;
            trim(t, &kb, &kz);
            trim(t, &v, &vz);
            if (eq < z && same(t + kb, kz - kb, key)) {
                e.key = 1;
                e.line = b;
                e.value = v;
                e.end = z;
                return e;
            }
        }
        p = next;
    }
    return e;
}

int GetPrivateProfileStringW(const wchar16 *section, const wchar16 *key, const wchar16 *def,
                             wchar16 *ret, int size, const wchar16 *path)
{
    char *name = utf8(path);
    size_t n, len = wlen(def);
    int wide;
    wchar16 *t = load(name, &n, &wide);
    const wchar16 *src = def;
    struct entry e;
    free(name);
    if (t && (e = find(t, n, section, key)).key) {
        src = t + e.value;
        len = e.end - e.value;
    }
    if (size <= 0) {
        len = 0;
    } else {
        if (len > (size_t)size - 1)
            len = size - 1;
        for (size_t i = 0; i < len; i++)
            ret[i] = src[i];
        ret[len] = 0;
    }
    free(t);
    return (int)len;
}

static size_t put(wchar16 *d, size_t m, const char *ascii, const wchar16 *s)
{
    while (ascii && *ascii)
        d[m++] = (unsigned char)*ascii++;
    while (s && *s)
        d[m++] = *s++;
    return m;
}

static void emit(FILE *f, const wchar16 *s, size_t n, int wide)
{
    for (size_t i = 0; i < n; i++) {
        if (wide) {
            fputc(s[i] & 0xFF, f);
            fputc(s[i] >> 8, f);
        } else {
            fputc(s[i] < 0x100 ? s[i] : '?', f);
        }
    }
}

/* Replaces the key's value, or adds the key to its section, or appends the section; the file keeps
   its encoding, and a new one is 8-bit. Returns 0 when the file can't be written. */
int64_t WritePrivateProfileStringW(const wchar16 *section, const wchar16 *key, const wchar16 *val,
                                   const wchar16 *path)
{
    char *name = utf8(path);
    size_t n = 0, m = 0, a, b;
    int wide = 0;
    wchar16 *t = load(name, &n, &wide);
    struct entry e = { 0 };
    if (t)
        e = find(t, n, section, key);
    wchar16 *mid = malloc((wlen(section) + wlen(key) + wlen(val) + 16) * sizeof *mid);
    if (e.key) {
        a = e.line;
        b = e.end;
    } else {
        a = b = e.section ? e.insert : n;
        if (a == n && n > 0 && t[n - 1] != '\n')
            m = put(mid, m, "\r\n", NULL);
        if (!e.section)
            m = put(mid, put(mid, m, "[", section), "]\r\n", NULL);
    }
    m = put(mid, put(mid, m, NULL, key), "=", val);
    if (!e.key)
        m = put(mid, m, "\r\n", NULL);

    FILE *f = fopen(name, "wb");
    int ok = f != NULL;
    if (f) {
        if (wide)
            emit(f, (const wchar16[]){ 0xFEFF }, 1, 1);
        emit(f, t, a, wide);
        emit(f, mid, m, wide);
        if (t)
            emit(f, t + b, n - b, wide);
        ok = !ferror(f) & (fclose(f) == 0);
    }
    free(name);
    free(t);
    free(mid);
    return ok;
}
