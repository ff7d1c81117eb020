/*
 * STAND-IN for Windows' kernel32 profile (INI) API, which Mono on Linux does not have.
 * Built into libkernel32.so beside each .exe; Mono resolves [DllImport("kernel32")] to it and,
 * for CharSet.Unicode, calls the ...W exports with UTF-16 strings.
 * It replaces only the two calls the programs make: GetPrivateProfileStringW and
 * WritePrivateProfileStringW, with section and key given. Sections and keys match without
 * regard to case, values are trimmed, a missing file or key gives the default, a value longer
 * than the buffer is cut to nSize - 1 characters, and errno is 2 (ERROR_FILE_NOT_FOUND) when
 * the file is missing, 0 otherwise. Backslashes in the file name are read as '/'.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

typedef uint16_t wchar16;

/* UTF-16 (BMP) to a malloc'ed UTF-8 string; NULL stays NULL. */
static char *to_utf8(const wchar16 *s)
{
    size_t n = 0, i, o = 0;
    char *out;
    if (!s) return NULL;
    while (s[n]) n++;
    out = malloc(n * 3 + 1);
    for (i = 0; i < n; i++) {
        unsigned c = s[i];
        if (c < 0x80) out[o++] = (char)c;
        else if (c < 0x800) { out[o++] = (char)(0xC0 | (c >> 6)); out[o++] = (char)(0x80 | (c & 0x3F)); }
        else { out[o++] = (char)(0xE0 | (c >> 12)); out[o++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[o++] = (char)(0x80 | (c & 0x3F)); }
    }
    out[o] = 0;
    return out;
}

/* UTF-8 into a UTF-16 buffer of nSize characters, cut to nSize - 1; returns characters written. */
static int from_utf8(const char *s, wchar16 *dst, int nSize)
{
    int o = 0;
    const unsigned char *p = (const unsigned char *)s;
    if (nSize <= 0) return 0;
    while (*p && o < nSize - 1) {
        unsigned c = *p++;
        if (c >= 0xE0 && p[0] && p[1]) { c = ((c & 0x0F) << 12) | ((p[0] & 0x3F) << 6) | (p[1] & 0x3F); p += 2; }
        else if (c >= 0xC0 && p[0]) { c = ((c & 0x1F) << 6) | (p[0] & 0x3F); p += 1; }
        dst[o++] = (wchar16)c;
    }
    dst[o] = 0;
    return o;
}

static char *unix_path(const wchar16 *name)
{
    char *path = to_utf8(name), *c;
    for (c = path; c && *c; c++) if (*c == '\\') *c = '/';
    return path;
}

static char *trim(char *s)
{
    char *e;
    while (*s && isspace((unsigned char)*s)) s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

/* Reads the whole file; NULL when it can't be opened. */
static char *read_all(const char *path, long *len)
{
    FILE *f = fopen(path, "rb");
    char *buf;
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    *len = ftell(f);
    fseek(f, 0, SEEK_SET);
    buf = malloc(*len + 1);
    *len = (long)fread(buf, 1, *len, f);
    buf[*len] = 0;
    fclose(f);
    return buf;
}

/* Is this line "[section]" for the given name? */
static int is_section(const char *line, const char *section)
{
    char tmp[1024], *t, *end;
    snprintf(tmp, sizeof tmp, "%s", line);
    t = trim(tmp);
    if (*t != '[' || !(end = strchr(t, ']'))) return -1;
    *end = 0;
    return strcasecmp(trim(t + 1), section) == 0;
}

/* If the line is "key=value" for the given key, copies the trimmed value into val. */
static int key_value(const char *line, const char *key, char *val, size_t size)
{
    char tmp[4096], *eq, *v;
    size_t n;
    snprintf(tmp, sizeof tmp, "%s", line);
    if (!(eq = strchr(tmp, '='))) return 0;
    *eq = 0;
    if (strcasecmp(trim(tmp), key) != 0) return 0;
    v = trim(eq + 1);
    n = strlen(v);
    if (n >= 2 && ((v[0] == '"' && v[n - 1] == '"') || (v[0] == '\'' && v[n - 1] == '\''))) { v[n - 1] = 0; v++; }
    snprintf(val, size, "%s", v);
    return 1;
}

int GetPrivateProfileStringW(const wchar16 *lpAppName, const wchar16 *lpKeyName, const wchar16 *lpDefault,
                             wchar16 *lpReturnedString, uint32_t nSize, const wchar16 *lpFileName)
{
    char *path = unix_path(lpFileName), *section = to_utf8(lpAppName), *key = to_utf8(lpKeyName);
    char *def = to_utf8(lpDefault), *data, *line, *save = NULL, value[4096];
    long len = 0;
    int in_section = 0, found = 0, ret;

    data = read_all(path, &len);
    if (data) {
        for (line = strtok_r(data, "\r\n", &save); line && !found; line = strtok_r(NULL, "\r\n", &save)) {
            int s = is_section(line, section ? section : "");
            if (s >= 0) in_section = s;
            else if (in_section && key && key_value(line, key, value, sizeof value)) found = 1;
        }
        free(data);
    }
    if (!found) snprintf(value, sizeof value, "%s", def ? trim(def) : "");
    ret = from_utf8(value, lpReturnedString, (int)nSize);
    free(path); free(section); free(key); free(def);
    errno = data ? 0 : ENOENT;
    return ret;
}

int WritePrivateProfileStringW(const wchar16 *lpAppName, const wchar16 *lpKeyName, const wchar16 *lpString,
                               const wchar16 *lpFileName)
{
    char *path = unix_path(lpFileName), *section = to_utf8(lpAppName), *key = to_utf8(lpKeyName);
    char *value = to_utf8(lpString), *data, *line, *next, scratch[4096];
    long len = 0;
    int in_section = 0, section_seen = 0, done = 0, ok = 0;
    FILE *f;

    if (!path || !section || !key || !value) goto out;
    data = read_all(path, &len);
    if (!(f = fopen(path, "wb"))) { free(data); goto out; }
    for (line = data; line && *line; line = next) {
        size_t n = strcspn(line, "\r\n");
        char saved = line[n];
        int s;
        next = line + n;
        while (*next == '\r' || *next == '\n') next++;
        line[n] = 0;
        s = is_section(line, section);
        if (s >= 0) {
            if (in_section && !done) { fprintf(f, "%s=%s\r\n", key, value); done = 1; }
            in_section = s;
            section_seen |= s;
        } else if (in_section && !done && key_value(line, key, scratch, sizeof scratch)) {
            fprintf(f, "%s=%s\r\n", key, value);
            done = 1;
            continue;
        }
        fprintf(f, "%s\r\n", line);
        line[n] = saved;
    }
    if (!done && in_section) done = fprintf(f, "%s=%s\r\n", key, value) > 0;
    if (!done && !section_seen) fprintf(f, "[%s]\r\n%s=%s\r\n", section, key, value);
    fclose(f);
    free(data);
    ok = 1;
out:
    free(path); free(section); free(key); free(value);
    errno = ok ? 0 : ENOENT;
    return ok;
}
